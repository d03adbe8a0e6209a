/// <summary>
/// Separator strings; delimiter0 joins answer ids into chat queue keys.
/// </summary>
public static class ServiceSymbols
{
    public readonly static string delimiter0 = "&&&";
    public readonly static string delimiter1 = "###";
}
