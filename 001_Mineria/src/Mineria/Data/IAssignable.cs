/*
 * Declares a single Assign method that takes its source as an untyped object.
 */
namespace Mineria.Data {

    public interface IAssignable {
        void Assign(object original);
    }

}
