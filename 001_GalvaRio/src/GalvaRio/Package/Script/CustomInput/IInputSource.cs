/*
 * Interface for sources that reactions of type T bind themselves to.
 */
namespace GalvaRio.CustomInput {
    public interface IInputSource<T> where T : InputReaction {
        void BindReaction(T reaction);
    }
}
