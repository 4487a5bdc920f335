/// <summary>
/// This is a serilizable class for codes to be used in the random list
/// </summary>
[System.Serializable]
public class CodeAndWeight : ObjectAndWeight
{
    #region Constructor

    public CodeAndWeight(){}
    public CodeAndWeight(CodeAndWeight toCopy) : base(toCopy)
    {
        // Takes over the source's code after the base constructor has copied the shared weight
        // state.
        item = toCopy.item;
    }

    #endregion

    #region Object & Weight Overrides

    /// <summary>
    /// The inspector label falls back to "&lt;None&gt;" when no code is assigned.
    /// </summary>
    public override string EditorDescription => $"CODE => {(item != null? item.Description : "<None>")}";

    public override bool IsMatch(string searchString)
    {
        string[] strings = searchString.Split(' ');
        foreach (string s in strings)
        {
            // Each space-separated term must occur in the Description, ignoring case. The first
            // miss rejects the item, and a null item accepts every search.
            if (item != null && item.Description.IndexOf(s, System.StringComparison.CurrentCultureIgnoreCase) < 0)
                return false;
        }
        return true;
    }
    #endregion

    #region Fields 
    public Code item;
    #endregion
}
