namespace SetupHelper.Service.Progress
{
    /// <summary>
    /// Progress of installing or upgrading the application.
    /// </summary>
    public readonly struct SetupProgress
    {
        /// <summary>
        /// The zero-based rank of current progress item.
        /// </summary>
        public int Rank { get; }

        /// <summary>
        /// Total amount of progress items that track <see cref="Rank" />.
        /// </summary>
        public int Total { get; }

        /// <summary>
        /// Percentage, 0-100.
        /// </summary>
        public int Percentage { get; }

        /// <summary>
        /// Creates a new instance of <see cref="SetupProgress" />.
        /// </summary>
        /// <param name="rank">Zero-based rank of current progress item.</param>
        /// <param name="total">Total amount of progress items that track <see cref="Rank" />.</param>
        /// <param name="percentage">Percentage of progress, 0-100.</param>
        public SetupProgress(int rank, int total, int percentage)
        {
            Rank = rank;
            Total = rank > total ? rank : total;
            Percentage = percentage;
        }
    }
}
