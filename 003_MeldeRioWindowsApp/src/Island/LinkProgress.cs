namespace MeldeRio.Windows.App.Island
{
    using System.ComponentModel;
    using System.Globalization;

    /// <summary>
    ///     Share link progress, <see cref="Value" /> and <see cref="Percent" />
    ///     change together while the link is requested.
    /// </summary>
    internal sealed class LinkProgress : INotifyPropertyChanged
    {
        /// <summary>
        /// Percent reads this field directly; a cast truncates, so 0.259 shows "25%" and only
        /// exactly 1 reaches "100%".
        /// </summary>
        private double _value;

        /// <inheritdoc />
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        ///     Gets or sets the share link progress between 0 and 1, raising
        ///     both this and <see cref="Percent" /> when it changes.
        /// </summary>
        public double Value
        {
            get => this._value;
            set
            {
                // Skipping equal values keeps repeated reports from raising bindings, and Percent
                // only changes when Value does.
                if (this._value != value)
                {
                    this._value = value;
                    // Percent has no setter of its own, so it must be announced here or its bound
                    // text would stay stale.
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Value)));
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Percent)));
                }
            }
        }

        /// <summary>
        ///     Gets the progress as a whole percentage, for instance
        ///     "25%".
        /// </summary>
        public string Percent => ((int)(this._value * 100)).ToString(CultureInfo.CurrentCulture) + "%";
    }
}
