using daldeRex;

namespace galvoRio;

internal class twSoloAPI
{
    private ITWLog _log;

    /// <summary>
    /// Initializes a new instance of the <see cref="twSoloAPI"/> class.
    /// </summary>
    public twSoloAPI(ITWLog iTWLog)
    {
        _log = iTWLog;
        // A null logger is accepted, in which case construction logs nothing.
        _log?.Info($"Softwarekey License Select for product {SoloConfiguration.ThisProductID}");
    }
}
