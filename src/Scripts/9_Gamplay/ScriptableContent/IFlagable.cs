/*
 * Lets an object replace its whole flag list, or add and remove flags.
 */
using System.Collections.Generic;

public interface IFlagable
{
    void SetThisFlags(List<Flag> flags);
}

public interface IGroupFlagable
{
    void AddFlags(List<Flag> flags);
    void AddFlag(Flag flag);
    void RemoveFlags(List<Flag> flags);
    void RemoveFlag(Flag flag);
}
