/*
 * Three phases of a touch gesture: start, progress and stop.
 */
namespace Mineria.HumanInput {

    public enum TouchGesturePhase {
        Start,
        Progress,
        Stop,
    }
}
