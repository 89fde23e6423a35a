/*
 * An empty interface: implementing it requires no members.
 */
namespace GalvaRio.CustomInput {
    public interface IKeyInputProcessor {
    }
}
