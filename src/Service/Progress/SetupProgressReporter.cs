/*
 * Binds a fixed rank and total to an optional IProgress, so callers pass only a percentage; each
 * call wraps it in a SetupProgress, and nothing is reported when progress is null.
 */
using System;

namespace SetupHelper.Service.Progress
{
    internal class SetupProgressReporter
    {
        private readonly int _rank;
        private readonly int _rankTotal;
        private readonly IProgress<SetupProgress> _progress;

        public SetupProgressReporter(int rank, int rankTotal, IProgress<SetupProgress> progress)
        {
            _rank = rank;
            _rankTotal = rankTotal;
            _progress = progress;
        }

        public void ReportProgress(int percentage)
        {
            _progress?.Report(new SetupProgress(_rank, _rankTotal, percentage));
        }
    }
}
