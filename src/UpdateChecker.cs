/// <summary>
/// A protocol header and version pair; CheckVersion accepts only an exact match of both.
/// </summary>
public static class UpdateChecker
{
    public const int HEADER = 1;
    public const int PROTOCOL_VERSION = 3;

    public static bool CheckVersion(int header, int protocolVersion)
    {
        return header == HEADER && protocolVersion == PROTOCOL_VERSION;
    }
}
