// The host's part: plays Risk of Rain 2 and its player for the RiskOfRoutes plug-in, over the stand-ins. It does none of the mod's work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Bootstrap;
using RiskOfOptions;
using RoR2;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.UI;
using Console = System.Console;
using Object = UnityEngine.Object;

public static class Host
{
    /// <summary>
    /// Carries the plug-in component; DontDestroyOnLoad keeps it alive across stage scene loads, so
    /// the mod is not torn down between stages.
    /// </summary>
    public static GameObject pluginObject;

    // As the game and BepInEx start a plug-in: content, config folder, chainloader entry, Awake, then RoR2Application.onLoad.
    public static void Start(bool cleanestHud)
    {
        GameContent.Load();
        Directory.CreateDirectory(Path.Combine("BepInEx", "config"));
        // Both flags on makes the process act as a host player, so code that checks either the
        // server or the client flag runs.
        NetworkServer.active = NetworkClient.active = true;
        // With the flag, a CleanestHud entry is added to the loaded plug-in list unless one is
        // there, so lookups by that GUID find it; only metadata is set and no instance exists.
        if (cleanestHud && !Chainloader.PluginInfos.ContainsKey("LordVGames.CleanestHud"))
            Chainloader.PluginInfos["LordVGames.CleanestHud"] = new BepInEx.PluginInfo { Metadata = new BepInEx.BepInPlugin("LordVGames.CleanestHud", "CleanestHud", "2.0.2") };
        pluginObject = new GameObject("RiskOfRoutes");
        Object.DontDestroyOnLoad(pluginObject);
        // AddComponent runs the BaseUnityPlugin constructor, which registers the plug-in info and
        // opens its config file, and then Awake.
        pluginObject.AddComponent<RiskOfRoutes.RiskOfRoutes>();
        // Raised only after Awake, so handlers the plug-in subscribes to onLoad in Awake are
        // called, as at game start.
        RoR2Application.RaiseOnLoad();
    }

    /// <summary>
    /// First player controller's master, or null with no player, so words that need a player throw
    /// and Program prints the error instead.
    /// </summary>
    static CharacterMaster Player => PlayerCharacterMasterController.instances.FirstOrDefault()?.master;
    static Interactor PlayerInteractor => Player?.GetBody()?.GetComponent<Interactor>();

    /// <summary>
    /// Route portals other than the teleporter: objects with both a RoutePortalManager and a
    /// SceneExitController but no TeleporterInteraction. portals prints indexes into this list and
    /// enter and look index into a fresh call, so they agree only while the find order stays the
    /// same.
    /// </summary>
    public static List<GameObject> Portals() => Object.FindObjectsOfType<RiskOfRoutes.RoutePortalManager>()
        .Where(m => m.GetComponent<SceneExitController>() && !m.GetComponent<TeleporterInteraction>()).Select(m => m.gameObject).ToList();

    /// <summary>
    /// Walks a slash path from a scene root: the first segment must equal a root's name, inactive
    /// ones included, and each later segment picks a child. Roots sharing that name are tried in
    /// turn until one resolves the whole path; null when none does.
    /// </summary>
    static GameObject FindPath(string path)
    {
        var parts = path.Split('/', 2);
        foreach (var root in Object.FindObjectsOfType<Transform>(true).Where(t => !t.parent && t.name == parts[0]))
        {
            var t = root;
            foreach (var p in parts.Length > 1 ? parts[1].Split('/') : new string[0])
            {   // "name[n]": the n-th child of that name (0-based), for siblings that share a name
                var k = p.EndsWith("]") ? p.LastIndexOf('[') : -1;
                // For "Panel[1]", k is 5, the name is "Panel" and the index is 1, so the second
                // child named Panel is taken, or null when there are fewer. Without brackets
                // Transform.Find is used.
                t = k < 0 ? t.Find(p) : Enumerable.Range(0, t.childCount).Select(t.GetChild).Where(c => c.name == p.Substring(0, k)).ElementAtOrDefault(int.Parse(p[(k + 1)..^1]));
                // A missing step ends this root only; the next root of the same name is then
                // tried.
                if (!t) break;
            }
            if (t) return t.gameObject;
        }
        return null;
    }

    /// <summary>
    /// FindAddress maps the name when it gives an address, else the name itself is the key;
    /// WaitForCompletion makes the load synchronous.
    /// </summary>
    static T Load<T>(string name) where T : Object => Addressables.LoadAssetAsync<T>(Addressables.FindAddress(name) ?? name).WaitForCompletion();

    // One line of the session: a host word plays the game's or player's part, anything else is typed into the console.
    public static void Line(string line)
    {
        var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0 || a[0].StartsWith("#")) return;
        string Arg(int i, string d = null) => a.Length > i ? a[i] : d;
        switch (a[0])
        {
            case "run":
                // All registered expansions are enabled; the word noexpansion anywhere on the line
                // removes only the routes expansion.
                var expansions = ExpansionCatalog.expansionDefs.Where(e => !(a.Contains("noexpansion") && e == RiskOfRoutes.RoutesExpansion.routesExpansion));
                var i = Array.IndexOf(a, "artifacts");
                // The word after artifacts is a comma list, so "artifacts a,b" looks up two names.
                var artifacts = i < 0 ? new ArtifactDef[0] : a[i + 1].Split(',').Select(ArtifactCatalog.FindArtifactDef);
                // Seed is the second word if it parses as an unsigned number, else 1: "run 42"
                // uses 42, while "run noexpansion" uses 1.
                Run.StartRun(ulong.TryParse(Arg(1), out var seed) ? seed : 1UL, expansions, artifacts);
                EngineLoop.Step();
                break;
            case "endrun": Run.EndRun(); break;
            case "stage": Stage.Begin(SceneCatalog.GetSceneDef(SceneCatalog.FindSceneIndex(a[1]))); EngineLoop.Step(); break;
            case "leave": Stage.instance.Complete(); break;
            // Count defaults to 1: "give Hoof 3" adds three, "give Hoof" one.
            case "give": Player.inventory.GiveItem(ItemCatalog.FindItemIndex(a[1]), int.Parse(Arg(2, "1"))); break;
            case "drone":
            case "spawn":
                // spawn and drone share the request; the word only picks the team, player for
                // drone and monster for spawn, with the default placement rule and the stage's
                // random generator.
                var request = new DirectorSpawnRequest(Load<SpawnCard>(a[1]), new DirectorPlacementRule(), Run.instance.stageRng)
                { teamIndexOverride = a[0] == "drone" ? TeamIndex.Player : TeamIndex.Monster };
                var spawned = DirectorCore.instance.TrySpawnObject(request);
                if (spawned && a[0] == "drone") spawned.GetComponent<MinionOwnership>().SetOwner(Player);
                // With boss on the line the spawn joins the teleporter boss group's combat squad;
                // without a teleporter or boss group the null checks skip this.
                if (spawned && a.Contains("boss")) TeleporterInteraction.instance?.bossGroup?.combatSquad.AddMember(spawned.GetComponent<CharacterMaster>());
                Console.WriteLine(spawned ? $"spawned {spawned.name}" : "spawn failed");
                break;
            case "kill": // the player kills every living monster
                // Only monsters with a body are taken, listed before any dies, so the printed
                // count matches the kills.
                var dead = CharacterMaster.readOnlyInstancesList.Where(m => m.teamIndex == TeamIndex.Monster && m.GetBody()).ToList();
                dead.ForEach(m => m.GetBody().healthComponent.Suicide());
                Console.WriteLine($"killed {dead.Count}");
                break;
            case "buy":
                // Matches by name prefix, so "buy Chest1" also finds "Chest1(Clone)"; with several
                // matches the find order decides.
                var purchase = Object.FindObjectsOfType<PurchaseInteraction>().FirstOrDefault(p => p.name.StartsWith(a[1]));
                if (!purchase) { Console.WriteLine("no such interactable"); break; }
                var price = new StringBuilder();
                // The price is printed before the attempt, so it appears even if the purchase
                // fails.
                CostTypeCatalog.GetCostTypeDef(purchase.costType).BuildCostStringStyled(purchase.cost, price, false);
                Console.WriteLine($"{purchase.name}: {price}");
                PlayerInteractor.AttemptInteraction(purchase.gameObject);
                break;
            case "charge": TeleporterInteraction.instance.Charge(); EngineLoop.Step(); break;
            case "teleport": PlayerInteractor.AttemptInteraction(TeleporterInteraction.instance.gameObject); EngineLoop.Step(); break;
            case "portals":
                var n = 0;
                foreach (var p in Portals())
                {
                    var m = p.GetComponent<RiskOfRoutes.RoutePortalManager>();
                    var node = m.routeNode;
                    // Node fields print empty when the portal has no route node, and dest empty
                    // when the index has no scene def.
                    Console.WriteLine($"[{n++}] {p.name} node=({node?.x},{node?.y},{node?.portalType}) dest={SceneCatalog.GetSceneDef((SceneIndex)m.destinationSceneIndex)?.baseSceneName} mods={string.Join(",", m.stageModifiers)}");
                }
                break;
            case "enter": PlayerInteractor.AttemptInteraction(Portals()[int.Parse(a[1])]); EngineLoop.Step(); break;
            // Moves the run stopwatch by the given seconds: "clock 60" adds a minute, a negative
            // value turns it back.
            case "clock": Run.instance.SetRunStopwatch(Run.instance.GetRunStopwatch() + float.Parse(a[1])); EngineLoop.Step(); break;
            case "key": Input.Press(Enum.Parse<KeyCode>(a[1])); EngineLoop.Step(); break;
            case "hud": Object.Instantiate(Load<GameObject>("RoR2/Base/UI/HUDSimple.prefab")); EngineLoop.Step(); break;
            case "look":
                // The portal is the player's focused interactable for one step only and is then
                // cleared, so code reading the focus sees it during that step alone.
                Player.GetBody().GetComponent<InteractionDriver>().currentInteractable = Portals()[int.Parse(a[1])];
                EngineLoop.Step();
                Player.GetBody().GetComponent<InteractionDriver>().currentInteractable = null;
                break;
            case "gameover":
                var report = Object.Instantiate(Load<GameObject>("RoR2/Base/UI/GameEndReportPanel.prefab"));
                report.GetComponent<RoR2.UI.GameEndReportPanelController>().SetDisplayData(new RoR2.UI.GameEndReportPanelController.DisplayData());
                break;
            case "options":
                foreach (var o in ModSettingsManager.mods.Values.SelectMany(m => m.options)) Console.WriteLine($"{o.Category} / {o.Name} = {o.Value}");
                break;
            case "option":
                // The name is every word after option up to "=", rejoined with single spaces, and
                // the value is all words after it: "option Show Map = true" finds "Show Map" and
                // sets "true". A button option is pressed and its value ignored; First throws when
                // no name matches.
                var opt = ModSettingsManager.mods.Values.SelectMany(m => m.options).First(o => o.Name == string.Join(' ', a.Skip(1).TakeWhile(w => w != "=")));
                if (opt is RiskOfOptions.Options.GenericButtonOption b) b.Press();
                else opt.SetValue(string.Join(' ', a.SkipWhile(w => w != "=").Skip(1)));
                EngineLoop.Step();
                break;
            // Checked before the two cases below, so they run only when the path resolves and can
            // use FindPath's result directly; the path is the text after the word and one space.
            case "click" or "show" when !FindPath(line.Substring(a[0].Length + 1)): Console.WriteLine("no such object"); break;
            // 6 skips "click " and 5 below skips "show ".
            case "click": FindPath(line.Substring(6)).GetComponent<Button>().onClick.Invoke(); EngineLoop.Step(); break;
            case "show": Show(FindPath(line.Substring(5)).transform, ""); break;
            case "frame": EngineLoop.Step(int.Parse(Arg(1, "1"))); break;
            // Any other line goes to the game console as the first network user, or with no user
            // when there is none.
            default: RoR2.Console.instance.SubmitCmd(NetworkUser.readOnlyInstancesList.FirstOrDefault(), line); break;
        }
    }

    /// <summary>
    /// Prints the subtree depth first, two spaces more indent per level, flagging objects whose own
    /// active flag is off and adding TMP text and image sprite, colour and fill.
    /// </summary>
    static void Show(Transform t, string indent)
    {
        var text = t.GetComponent<TMPro.TMP_Text>()?.text;
        var image = t.GetComponent<Image>();
        Console.WriteLine($"{indent}{t.name}{(t.gameObject.activeSelf ? "" : " (inactive)")}{(text != null ? $" \"{text}\"" : "")}{(image ? $" sprite={image.sprite?.name} colour={image.color} fill={image.fillAmount}" : "")}");
        for (int i = 0; i < t.childCount; i++) Show(t.GetChild(i), indent + "  ");
    }
}
