using System.Collections.Generic;

namespace TunaDesktop.WindowsInterop
{
    /// <summary>
    /// The application of the first instance; later instances hand it their command-line arguments.
    /// </summary>
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
