/*
 * Holds, by input type, the level at which each input is disabled.
 */
using System.Collections.Generic;

public class MagicDisabledInputData : GenericDisabledInputData
{
    public Dictionary<int, DisabledType> levels = new Dictionary<int, DisabledType>();
}
