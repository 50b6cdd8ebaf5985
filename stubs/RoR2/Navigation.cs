// Stand-in for Risk of Rain 2: navigation enums spawn cards carry (no node graphs: placement is plain).
namespace RoR2
{
    public enum HullClassification { Human, Golem, BeetleQueen, Count }
}

namespace RoR2.Navigation
{
    [System.Flags] public enum NodeFlags : byte { None = 0, NoCeiling = 1, TeleporterOK = 2, NoCharacterSpawn = 4, NoChestSpawn = 8, NoShrineSpawn = 16 }
    public partial class MapNodeGroup
    {
        public enum GraphType { Ground, Air, Rail }
    }
}
