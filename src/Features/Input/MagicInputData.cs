using System.Collections.Generic;

public class MagicInputData : GenericInputData
{
    public override float Horizontal { get; set; }
    public override float Vertical { get; set; }

    // Values set on the input (by the AI, a zone, a tutorial), by input type; a button set is 1
    public Dictionary<int, float> values = new Dictionary<int, float>();
}
