namespace GalvaRio.CustomInput {
    public interface IKeyInputProcessor {
        bool GetKeyDown(string keyName);
        bool GetKeyHold(string keyName);
        bool GetKeyUp(string keyName);
    }
}
