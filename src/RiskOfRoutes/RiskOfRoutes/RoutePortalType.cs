/// <summary>
/// Route portal kinds; None is 0, so an unset field of this type reads as None.
/// </summary>
public enum RoutePortalType
{
    None = 0,
    Starting,
    Rare,
    ItemType,
    DroneType,
    ChefType,
    Combat,
    Heal,
    Utility,
    Colossus,
    FalseSon,
    Hardware,
    SolusWing,
    MoonTeleporter,
    Shop,
    Goldshores,
    Arena
}
