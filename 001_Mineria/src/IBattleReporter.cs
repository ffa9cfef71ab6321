/*
 * Receives a report made of a sender, a long time and a Fix64Point path.
 */
using System.Collections.Generic;
using Mineria.Data;

public interface IBattleReporter {
    void Report(object sender, long time, List<Fix64Point> path);
}
