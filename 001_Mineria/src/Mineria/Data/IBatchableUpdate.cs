/*
 * Declares a BeginUpdate and EndUpdate pair for bracketing a batch of changes.
 */
namespace Mineria.Data {

    public interface IBatchableUpdate {
        void BeginUpdate();

        void EndUpdate();
    }

}
