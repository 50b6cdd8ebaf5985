// Stand-in for MMHOOK: On.* hook events; Invoke<X> runs a hooked stand-in method's original body through its hooks (later-added hooks wrap earlier ones).
using R = RoR2;
using E = EntityStates;
using U = UnityEngine;
namespace On
{
    static class HookChain
    {
        /// <summary>
        /// Later-added hooks end up outermost, as in MonoMod. Unlike MMHOOK, where subscribing
        /// detours the game method itself, hooks here run only when an Invoke method is called.
        /// </summary>
        public static O Build<O, H>(O orig, H hooks, System.Func<H, O, O> wrap) where H : System.Delegate
        {
            if (hooks != null) foreach (H h in hooks.GetInvocationList()) orig = wrap(h, orig);
            return orig;
        }
    }
}
namespace On.RoR2.UI
{
    public static partial class HUD
    {
        public delegate void orig_Awake(R.UI.HUD self);
        public delegate void hook_Awake(orig_Awake orig, R.UI.HUD self);
        public static event hook_Awake Awake;
        public static void InvokeAwake(orig_Awake o, R.UI.HUD self) => HookChain.Build(o, Awake, (h, g) => (x0) => h(g, x0))(self);
    }
    public static partial class CurrentRunArtifactDisplayDataDriver
    {
        public delegate void orig_Refresh(R.UI.CurrentRunArtifactDisplayDataDriver self);
        public delegate void hook_Refresh(orig_Refresh orig, R.UI.CurrentRunArtifactDisplayDataDriver self);
        public static event hook_Refresh Refresh;
        public static void InvokeRefresh(orig_Refresh o, R.UI.CurrentRunArtifactDisplayDataDriver self) => HookChain.Build(o, Refresh, (h, g) => (x0) => h(g, x0))(self);
    }
    public static partial class GameEndReportPanelController
    {
        public delegate void orig_SetDisplayData(R.UI.GameEndReportPanelController self, R.UI.GameEndReportPanelController.DisplayData newDisplayData);
        public delegate void hook_SetDisplayData(orig_SetDisplayData orig, R.UI.GameEndReportPanelController self, R.UI.GameEndReportPanelController.DisplayData newDisplayData);
        public static event hook_SetDisplayData SetDisplayData;
        public static void InvokeSetDisplayData(orig_SetDisplayData o, R.UI.GameEndReportPanelController self, R.UI.GameEndReportPanelController.DisplayData newDisplayData) => HookChain.Build(o, SetDisplayData, (h, g) => (x0, x1) => h(g, x0, x1))(self, newDisplayData);
    }
    public static partial class ItemIcon
    {
        public delegate void orig_SetItemIndex_ItemIndex_int_float(R.UI.ItemIcon self, R.ItemIndex newItemIndex, int newItemCount, float newDurationPercent);
        public delegate void hook_SetItemIndex_ItemIndex_int_float(orig_SetItemIndex_ItemIndex_int_float orig, R.UI.ItemIcon self, R.ItemIndex newItemIndex, int newItemCount, float newDurationPercent);
        public static event hook_SetItemIndex_ItemIndex_int_float SetItemIndex_ItemIndex_int_float;
        public static void InvokeSetItemIndex_ItemIndex_int_float(orig_SetItemIndex_ItemIndex_int_float o, R.UI.ItemIcon self, R.ItemIndex newItemIndex, int newItemCount, float newDurationPercent) => HookChain.Build(o, SetItemIndex_ItemIndex_int_float, (h, g) => (x0, x1, x2, x3) => h(g, x0, x1, x2, x3))(self, newItemIndex, newItemCount, newDurationPercent);
    }
}
namespace On.RoR2
{
    public static partial class CostTypeDef
    {
        public delegate void orig_BuildCostStringStyled(R.CostTypeDef self, int cost, System.Text.StringBuilder stringBuilder, bool forWorldDisplay, bool includeColor);
        public delegate void hook_BuildCostStringStyled(orig_BuildCostStringStyled orig, R.CostTypeDef self, int cost, System.Text.StringBuilder stringBuilder, bool forWorldDisplay, bool includeColor);
        public static event hook_BuildCostStringStyled BuildCostStringStyled;
        public static void InvokeBuildCostStringStyled(orig_BuildCostStringStyled o, R.CostTypeDef self, int cost, System.Text.StringBuilder stringBuilder, bool forWorldDisplay, bool includeColor) => HookChain.Build(o, BuildCostStringStyled, (h, g) => (x0, x1, x2, x3, x4) => h(g, x0, x1, x2, x3, x4))(self, cost, stringBuilder, forWorldDisplay, includeColor);
    }
    public static partial class TeleporterInteraction
    {
        public delegate void orig_OnInteractionBegin(R.TeleporterInteraction self, R.Interactor activator);
        public delegate void hook_OnInteractionBegin(orig_OnInteractionBegin orig, R.TeleporterInteraction self, R.Interactor activator);
        public static event hook_OnInteractionBegin OnInteractionBegin;
        public static void InvokeOnInteractionBegin(orig_OnInteractionBegin o, R.TeleporterInteraction self, R.Interactor activator) => HookChain.Build(o, OnInteractionBegin, (h, g) => (x0, x1) => h(g, x0, x1))(self, activator);
    }
    public static partial class DirectorCore
    {
        public delegate U.GameObject orig_TrySpawnObject(R.DirectorCore self, R.DirectorSpawnRequest directorSpawnRequest);
        public delegate U.GameObject hook_TrySpawnObject(orig_TrySpawnObject orig, R.DirectorCore self, R.DirectorSpawnRequest directorSpawnRequest);
        public static event hook_TrySpawnObject TrySpawnObject;
        public static U.GameObject InvokeTrySpawnObject(orig_TrySpawnObject o, R.DirectorCore self, R.DirectorSpawnRequest directorSpawnRequest) => HookChain.Build(o, TrySpawnObject, (h, g) => (x0, x1) => h(g, x0, x1))(self, directorSpawnRequest);
    }
    public static partial class BazaarController
    {
        public delegate void orig_Start(R.BazaarController self);
        public delegate void hook_Start(orig_Start orig, R.BazaarController self);
        public static event hook_Start Start;
        public static void InvokeStart(orig_Start o, R.BazaarController self) => HookChain.Build(o, Start, (h, g) => (x0) => h(g, x0))(self);
    }
    public static partial class ArenaMissionController
    {
        public delegate void orig_OnStartServer(R.ArenaMissionController self);
        public delegate void hook_OnStartServer(orig_OnStartServer orig, R.ArenaMissionController self);
        public static event hook_OnStartServer OnStartServer;
        public static void InvokeOnStartServer(orig_OnStartServer o, R.ArenaMissionController self) => HookChain.Build(o, OnStartServer, (h, g) => (x0) => h(g, x0))(self);
    }
    public static partial class SeerStationController
    {
        public delegate void orig_SetRunNextStageToTarget(R.SeerStationController self);
        public delegate void hook_SetRunNextStageToTarget(orig_SetRunNextStageToTarget orig, R.SeerStationController self);
        public static event hook_SetRunNextStageToTarget SetRunNextStageToTarget;
        public static void InvokeSetRunNextStageToTarget(orig_SetRunNextStageToTarget o, R.SeerStationController self) => HookChain.Build(o, SetRunNextStageToTarget, (h, g) => (x0) => h(g, x0))(self);
    }
    public static partial class PickupDisplay
    {
        public delegate void orig_RebuildModel(R.PickupDisplay self, U.GameObject modelObjectOverride);
        public delegate void hook_RebuildModel(orig_RebuildModel orig, R.PickupDisplay self, U.GameObject modelObjectOverride);
        public static event hook_RebuildModel RebuildModel;
        public static void InvokeRebuildModel(orig_RebuildModel o, R.PickupDisplay self, U.GameObject modelObjectOverride) => HookChain.Build(o, RebuildModel, (h, g) => (x0, x1) => h(g, x0, x1))(self, modelObjectOverride);
        public delegate void orig_Update(R.PickupDisplay self);
        public delegate void hook_Update(orig_Update orig, R.PickupDisplay self);
        public static event hook_Update Update;
        public static void InvokeUpdate(orig_Update o, R.PickupDisplay self) => HookChain.Build(o, Update, (h, g) => (x0) => h(g, x0))(self);
    }
    public static partial class GenericPickupController
    {
        public delegate string orig_GetDisplayName(R.GenericPickupController self);
        public delegate string hook_GetDisplayName(orig_GetDisplayName orig, R.GenericPickupController self);
        public static event hook_GetDisplayName GetDisplayName;
        public static string InvokeGetDisplayName(orig_GetDisplayName o, R.GenericPickupController self) => HookChain.Build(o, GetDisplayName, (h, g) => (x0) => h(g, x0))(self);
        public delegate R.IInspectInfoProvider orig_GetInspectInfoProvider(R.GenericPickupController self);
        public delegate R.IInspectInfoProvider hook_GetInspectInfoProvider(orig_GetInspectInfoProvider orig, R.GenericPickupController self);
        public static event hook_GetInspectInfoProvider GetInspectInfoProvider;
        public static R.IInspectInfoProvider InvokeGetInspectInfoProvider(orig_GetInspectInfoProvider o, R.GenericPickupController self) => HookChain.Build(o, GetInspectInfoProvider, (h, g) => (x0) => h(g, x0))(self);
    }
    public static partial class ShopTerminalBehavior
    {
        public delegate void orig_Start(R.ShopTerminalBehavior self);
        public delegate void hook_Start(orig_Start orig, R.ShopTerminalBehavior self);
        public static event hook_Start Start;
        public static void InvokeStart(orig_Start o, R.ShopTerminalBehavior self) => HookChain.Build(o, Start, (h, g) => (x0) => h(g, x0))(self);
    }
    public static partial class Run
    {
        public delegate void orig_FixedUpdate(R.Run self);
        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, R.Run self);
        public static event hook_FixedUpdate FixedUpdate;
        public static void InvokeFixedUpdate(orig_FixedUpdate o, R.Run self) => HookChain.Build(o, FixedUpdate, (h, g) => (x0) => h(g, x0))(self);
    }
    public static partial class PurchaseInteraction
    {
        public delegate void orig_Awake(R.PurchaseInteraction self);
        public delegate void hook_Awake(orig_Awake orig, R.PurchaseInteraction self);
        public static event hook_Awake Awake;
        public static void InvokeAwake(orig_Awake o, R.PurchaseInteraction self) => HookChain.Build(o, Awake, (h, g) => (x0) => h(g, x0))(self);
    }
}
namespace On.EntityStates.FalseSonBoss
{
    public static partial class SkyJumpDeathState
    {
        public delegate void orig_GiveColossusItem(E.FalseSonBoss.SkyJumpDeathState self);
        public delegate void hook_GiveColossusItem(orig_GiveColossusItem orig, E.FalseSonBoss.SkyJumpDeathState self);
        public static event hook_GiveColossusItem GiveColossusItem;
        public static void InvokeGiveColossusItem(orig_GiveColossusItem o, E.FalseSonBoss.SkyJumpDeathState self) => HookChain.Build(o, GiveColossusItem, (h, g) => (x0) => h(g, x0))(self);
    }
}
