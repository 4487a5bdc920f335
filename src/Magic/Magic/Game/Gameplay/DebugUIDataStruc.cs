// A line of the debug interface, filled by the behavior that owns it
public class DebugUIDataStruc
{
    public string value = "";
}
