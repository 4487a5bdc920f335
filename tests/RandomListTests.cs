/*
 * Checks how a RandomList picks assets. The helpers build weighted entries and wrap them in a
 * RandomList, and Pick turns one GetAssetToSpawn call into its guids. Each test passes its own
 * seeded System.Random, so the picks are repeatable. The tests cover weighted Or lists, same-seed
 * repeats and And lists with nested lists. They also cover modifiers that disable tagged entries,
 * entries left out until a reset, and the mapper from spawner to list.
 */
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;
using Xunit;

public class RandomListTests : EngineTest
{
    public RandomListTests()
    {
        // xUnit builds a new instance for each test, so each test gets a new managers object,
        // including the GlobalDataModifierManager that AModifierFindsEntriesByTag uses.
        Room.Managers();
    }

    private static AssetAndWeight Asset(string guid, float weight, params string[] tags)
    {
        // The tags go into a new list, so the entry does not share the params array.
        return new AssetAndWeight { asset = new MagicAsset(guid), weight = weight, tags = new List<string>(tags) };
    }

    private static RandomList List(AndOrObjectList.Type type, params ObjectContainer[] containers)
    {
        RandomList list = ScriptableObject.CreateInstance<RandomList>();
        list.allAssets = new AndOrObjectList { type = type, allAssets = new List<ObjectContainer>(containers) };
        return list;
    }

    /// <summary>
    /// Returns the guids in the order GetAssetToSpawn returns them, and starts each call with an
    /// empty list.
    /// </summary>
    private static List<string> Pick(RandomList list, System.Random random)
    {
        List<string> guids = new List<string>();
        foreach (MagicAsset asset in list.GetAssetToSpawn(random, new List<MagicAsset>()))
        {
            guids.Add(asset.Guid);
        }
        return guids;
    }

    [Fact]
    public void AnOrListPicksByWeight()
    {
        // The zero-weight entry must never come out. Bat holds 3 of the 4 weight units, so about
        // 300 of the 400 picks should be bat, and 260–340 allows a spread of 40 either way.
        RandomList list = List(AndOrObjectList.Type.Or, Asset("slime", 1f), Asset("never", 0f), Asset("bat", 3f));
        System.Random random = new System.Random(7);

        Dictionary<string, int> counts = new Dictionary<string, int> { { "slime", 0 }, { "never", 0 }, { "bat", 0 } };
        for (int i = 0; i < 400; i++)
        {
            List<string> picked = Pick(list, random);
            // An Or list yields exactly one asset per call.
            Assert.Single(picked);
            counts[picked[0]]++;
        }

        Assert.Equal(0, counts["never"]);
        Assert.InRange(counts["bat"], 260, 340);
    }

    [Fact]
    public void TheSameSeedGivesTheSamePicks()
    {
        RandomList list = List(AndOrObjectList.Type.Or, Asset("a", 1f), Asset("b", 1f), Asset("c", 1f));
        List<string> first = new List<string>();
        List<string> second = new List<string>();
        System.Random firstRandom = new System.Random(42);
        System.Random secondRandom = new System.Random(42);

        for (int i = 0; i < 20; i++)
        {
            first.AddRange(Pick(list, firstRandom));
            second.AddRange(Pick(list, secondRandom));
        }

        Assert.Equal(first, second);
        // Shows that the seed gives more than one distinct pick, so the equal sequences do not
        // come from a list that always returns the same entry.
        Assert.True(new HashSet<string>(first).Count > 1);
    }

    [Fact]
    public void AnAndListTakesEveryEntryAndNestedLists()
    {
        RandomList inner = List(AndOrObjectList.Type.Or, Asset("chest", 1f));
        // The nested list is added through a RandomListContainer. The And list returns every entry
        // in order, with the inner list's own pick in its place.
        RandomList list = List(AndOrObjectList.Type.And, Asset("door", 1f), new RandomListContainer { randomL = inner, weight = 1f });

        Assert.Equal(new[] { "door", "chest" }, Pick(list, new System.Random(1)));
    }

    [Fact]
    public void AModifierFindsEntriesByTag()
    {
        // With weight 1000, rare wins under seed 3. Both picks use seed 3, so the only change
        // between them is the modifier.
        RandomList list = List(AndOrObjectList.Type.Or, Asset("common", 1f), Asset("rare", 1000f, "rare"));
        GlobalDataModifier.RandomListModifier disableRare = new GlobalDataModifier.RandomListModifier
        {
            changeActiveState = true,
            newActiveState = new GlobalDataModifier.BoolVariableOperation { boolValue = false },
            randomListTagFilter = new List<string> { "rare" }
        };
        GlobalDataModifier modifier = ScriptableObject.CreateInstance<GlobalDataModifier>();
        modifier.randomListModifiers = new List<GlobalDataModifier.RandomListModifier> { disableRare };

        Assert.Equal(new[] { "rare" }, Pick(list, new System.Random(3)));
        // Once the singleton from Room.Managers holds the modifier, every entry tagged "rare" is
        // set inactive, which leaves only common.
        SingletonMagic<GlobalDataModifierManager>.singleton.AddModifier(modifier);

        Assert.Equal(new[] { "common" }, Pick(list, new System.Random(3)));
    }

    [Fact]
    public void APickedEntryCanBeLeftOutUntilTheListIsReset()
    {
        Flag fire = Room.Flag("FIRE");
        Flag ice = Room.Flag("ICE");
        RandomList list = List(AndOrObjectList.Type.Or, new FlagAndWeight { flag = fire, weight = 1f }, new FlagAndWeight { flag = ice, weight = 1f });
        System.Random random = new System.Random(5);

        // With true as the third argument, a picked entry is left out of later picks. The result
        // holds ObjectAndWeight entries, so it is cast back to FlagAndWeight to read the flag.
        Flag first = ((FlagAndWeight)list.GetAssetToSpawn(random, new List<ObjectAndWeight>(), true)[0]).flag;
        Flag second = ((FlagAndWeight)list.GetAssetToSpawn(random, new List<ObjectAndWeight>(), true)[0]).flag;
        Assert.NotSame(first, second);
        // Both flags have now been picked, so nothing is left to choose.
        Assert.Empty(list.GetAssetToSpawn(random, new List<ObjectAndWeight>(), true));

        // Brings the left-out entries back, so the next call picks one again.
        list.RenitTemporaryDisable();
        Assert.Single(list.GetAssetToSpawn(random, new List<ObjectAndWeight>(), true));
    }

    /// <summary>
    /// Lets the test fill the mapper's map directly.
    /// </summary>
    public class RandomListMapperAsset : RandomListMapper
    {
        public void Map(MagicAsset asset, RandomList list)
        {
            map[asset] = list;
        }
    }

    [Fact]
    public void TheMapperFindsTheListOfASpawner()
    {
        // A mapper that an earlier scene's spawner loaded is not this test's asset
        Object.DestroyImmediate(RandomListMapper.Instance);
        RandomListMapperAsset mapper = ScriptableObject.CreateInstance<RandomListMapperAsset>();
        RandomList list = List(AndOrObjectList.Type.Or, Asset("imp", 1f));
        mapper.Map(new MagicAsset("spawner-room-1"), list);
        Resources.Register("RandomListMapper", mapper);

        // The lookup uses a new MagicAsset with the same guid and still finds the list.
        Assert.Same(list, RandomListMapper.GetRandomList(new MagicAsset("spawner-room-1")));
        // A spawner with no mapping gives null.
        Assert.Null(RandomListMapper.GetRandomList(new MagicAsset("spawner-room-2")));
    }
}
