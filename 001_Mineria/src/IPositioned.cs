/*
 * Anything whose fixed-point Fix64Point position can be read.
 */
using Mineria.Data;

public interface IPositioned {
    Fix64Point Position {
        get;
    }
}
