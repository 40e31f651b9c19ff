namespace TunaDesktop
{
    /// <summary>
    /// The turning fish shown while a share preview loads; its storyboards are in its resources.
    /// </summary>
    public partial class TunaSpinner
    {
        public TunaSpinner()
        {
            InitializeComponent();
        }
    }
}
