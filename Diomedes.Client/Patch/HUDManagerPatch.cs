/*
 * Changes chat and HUD behaviour for the HUD manager while a match is active. Init registers
 * On-hooks, which wrap whole methods, and IL hooks, which rewrite method bodies. Most IL edits
 * insert a call to CheckSettingsForDeadTalk or CheckSettingsForGlobalChat ahead of an existing
 * check, then branch past that check when the current match's chat settings allow it. Other IL
 * edits swap numeric limits for larger constants. The Awake hook creates shift_Action, which
 * CancelOnShift reads; until that first Awake the field is null and submission is never blocked.
 */
using System;
using Athena;
using Diomedes.Client.Match;
using GameNetcodeStuff;
using HarmonyLib;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using Mono.Cecil.Cil;
using Diomedes.Client.UI;
using Diomedes.Shared.GameMode.GameSettings;
using Diomedes.Shared.Packets;

namespace Diomedes.Client.Patch;

internal static class HUDManagerPatch
{
    /// <summary>
    /// Created once, on the first HUD Awake, and reused by every later HUD instance.
    /// </summary>
    private static InputAction shift_Action;

    internal static void Init()
    {
        On.HUDManager.DisplayNewDeadline += OnPostQuotaAction;
        On.HUDManager.Awake += AddInGameDiomedesUI;
        On.HUDManager.SubmitChat_performed += CancelOnShift;
        On.HUDManager.HideHUD += RerevealHUDOnHide;
        On.HUDManager.AddChatMessage += AllowRepeatMessages;

        // Each IL hook searches for a fixed instruction pattern. On a failed search it logs an
        // error and makes no further edits to that body.
        IL.HUDManager.SubmitChat_performed += AdjustChatChecks;
        // This one does SERVER SIDE checks
        IL.HUDManager.AddPlayerChatMessageServerRpc += RemoveChatMessageLimitFromServer;
        // This one does CLIENT SIDE checks, which can cause chat messages to not work even with the SERVER SIDE check being removed.
        IL.HUDManager.AddPlayerChatMessageClientRpc += AllowGlobalChat;
        IL.HUDManager.AddPlayerChatMessageClientRpc += AllowDeadToTalkToAliveViceVersa;
        IL.HUDManager.AddChatMessage += EditPlayerNameToCrewColor;
        IL.HUDManager.AddChatMessage += AllowMoreMessageHistory;
        
        try
        {
            // Wraps SetupBalanceAdjustments, found by reflection, so that after it runs, each
            // connecting client is sent an ACVPacket with VID 1. Any exception thrown while
            // resolving or creating the hook is swallowed, so the rest of Init is unaffected.
            DiomedesPlugin.Hooks.Add(new Hook(
                AccessTools.DeclaredMethod(typeof(DiomedesPlugin), "SetupBalanceAdjustments"),
                (Action<DiomedesPlugin> orig, DiomedesPlugin self) =>
                {
                    orig(self);
                    DiomedesPlugin.NetworkManager.OnClientConnect += conn =>
                    {
                        new ACVPacket()
                        {
                            VID = 1
                        }.Send(conn);
                    };
                }
            ));
        }
        catch
        {
            
        }
    }

    /// <summary>
    /// Inserts a call and a brtrue to the target of the isPlayerDead brfalse (the alive path). When
    /// dead talk is enabled, a dead local player is handled as if alive.
    /// </summary>
    private static void RemoveDeadPlayerCheck(ILContext il)
    {
        ILCursor c = new(il);
        ILLabel continueLabel = null;
        if (!c.TryGotoNext(MoveType.Before, x => x.MatchLdarg(0), 
                x => x.MatchLdfld<HUDManager>("localPlayer"),
                x => x.MatchLdfld<PlayerControllerB>("isPlayerDead"),
                x => x.MatchBrfalse(out continueLabel)))
        {
            DiomedesPlugin.Logger.Error("Failed to patch DeadPlayerCheck for method {MethodName}", il.Method.Name);
            return;
        }
        
        c.Emit(OpCodes.Call,
            AccessTools.Method(typeof(HUDManagerPatch), nameof(CheckSettingsForDeadTalk)));
        c.Emit(OpCodes.Brtrue_S, continueLabel);
    }

    /// <summary>
    /// The original runs first. The reveal trigger fires only when hiding, for a dead local player,
    /// inside a match that enables dead/alive talk.
    /// </summary>
    private static void RerevealHUDOnHide(On.HUDManager.orig_HideHUD orig, HUDManager self, bool hide)
    {
        orig(self, hide);
        if (!hide)
            return;
        
        if (!GameNetworkManager.Instance.localPlayerController.isPlayerDead)
            return;
        
        if (DiomedesPlugin.IsNotInMatch())
            return;

        if (!DiomedesPlugin.CurrentMatch!.GameMode.ChatSettings.DeadAliveTalk)
            return;
        
        HUDManager.Instance.HUDAnimator.SetTrigger("revealHud");
    }

    /// <summary>
    /// Rewrites the string array that builds a chat line. The red name tag becomes the local crew's
    /// colour, the apostrophe is dropped from the separator, and the instruction supplying element
    /// 4 now supplies "&lt;/color&gt;". If a later search fails, the earlier edits stay in place.
    /// </summary>
    private static void EditPlayerNameToCrewColor(ILContext il)
    {
        ILCursor c = new ILCursor(il);
        if (!c.TryGotoNext(MoveType.Before, 
                x => x.MatchLdstr("<color=#FF0000>"),
                x => x.MatchStelemRef(),
                x => x.MatchDup(),
                x => x.MatchLdcI4(1))) // the <color=#FF0000> for the player name
        {
            DiomedesPlugin.Logger.Error("Failed to patch HUDManager.AddChatMessage (1) (1)");
            return;
        }

        c.Remove(); // remove the Ldstr 
        // The getter pushes CurrentMatch, which GetCrewColor takes as its argument. Together they
        // leave one string on the stack where the removed literal stood, so the array store that
        // follows is unchanged.
        c.Emit(OpCodes.Call, AccessTools.PropertyGetter(typeof(DiomedesPlugin), nameof(DiomedesPlugin.CurrentMatch)));
        c.Emit(OpCodes.Call, AccessTools.Method(typeof(HUDManagerPatch), nameof(GetCrewColor)));
        
        if (!c.TryGotoNext(MoveType.Before,
                x => x.MatchLdstr("</color>: <color=#FFFF00>'"),
                x => x.MatchStelemRef(),
                x => x.MatchDup(),
                x => x.MatchLdcI4(3)))
        {
            DiomedesPlugin.Logger.Error("Failed to patch HUDManager.AddChatMessage (1) (1)");
            return;
        }
        c.Remove();
        c.Emit(OpCodes.Ldstr, "</color>: <color=#FFFF00>");

        if (!c.TryGotoNext(MoveType.After,
                x => x.MatchLdarg(1),
                x => x.MatchStelemRef(),
                x => x.MatchDup(),
                x => x.MatchLdcI4(4)))
        {
            DiomedesPlugin.Logger.Error("Failed to patch HUDManager.AddChatMessage (1) (2)");
            return;
        }

        c.Remove();
        c.Emit(OpCodes.Ldstr, "</color>");
    }
    
    /// <summary>
    /// Outside a match, or without a local crew, it returns the same red tag the game used. The
    /// name colour then stays as before.
    /// </summary>
    private static string GetCrewColor(ClientMatch? match)
    {
        var crewInfo = match?.LocalUserCrew;
        if (crewInfo == null) return "<color=#FF0000>";
        string hex = crewInfo.Color.ToHexCode();
        return $"<color={hex}>";
    }
    
    /// <summary>
    /// Marks where the sender-vs-local isPlayerDead comparison starts, then takes the beq target,
    /// the path used when both dead states are equal. At the marked start it inserts a branch to
    /// that target, so the comparison is skipped when dead talk is enabled.
    /// </summary>
    private static void AllowDeadToTalkToAliveViceVersa(ILContext il)
    {
        ILCursor c = new ILCursor(il);
        if (!c.TryGotoNext(MoveType.Before, x => x.MatchLdarg(0), 
                x => x.MatchLdfld<HUDManager>("playersManager"),
                x => x.MatchLdfld<StartOfRound>("allPlayerScripts"),
                x => x.MatchLdarg(2),
                x => x.MatchLdelemRef()))
        {
            DiomedesPlugin.Logger.Error("Failed to patch HUDManager.AddPlayerChatMessageClientRpc (1) (1)");
            return;
        }
        // Saved because the second search moves the cursor past the point where the new
        // instructions must go.
        int index = c.Index;
        
        ILLabel skipLabel = null;
        if (!c.TryGotoNext(MoveType.After, 
                x => x.MatchLdfld<GameNetworkManager>("localPlayerController"),
                x => x.MatchLdfld<PlayerControllerB>("isPlayerDead"),
                x => x.MatchBeq(out skipLabel)))
        {
            DiomedesPlugin.Logger.Error("Failed to patch HUDManager.AddPlayerChatMessageClientRpc (1) (2)");
            return;
        }

        c.Index = index;
        
        c.Emit(OpCodes.Call,
            AccessTools.Method(typeof(HUDManagerPatch), nameof(CheckSettingsForDeadTalk)));
        c.Emit(OpCodes.Brtrue_S, skipLabel);
    }

    /// <summary>
    /// The server returns early when the compared value exceeds 50. With 9999 in its place, that
    /// early return happens only above 9999.
    /// </summary>
    private static void RemoveChatMessageLimitFromServer(ILContext il)
    {
        ILCursor c = new ILCursor(il);
        if (!c.TryGotoNext(MoveType.Before, x => x.MatchLdcI4(50),
                x => x.MatchBle(out _),
                x => x.MatchRet(),
                x => x.MatchLdarg(0),
                x => x.MatchLdarg(1),
                x => x.MatchLdarg(2)))
        {
            DiomedesPlugin.Logger.Error("Failed to patch HUDManager.AddPlayerChatMessageServerRpc (2) (1)");
            return;
        }

        c.Remove();
        c.Emit(OpCodes.Ldc_I4, 9999);
    }

    /// <summary>
    /// Inserts the branch before the distance computation that ends in the 25f comparison. With
    /// global chat on, control jumps to the brtrue target after ldloc.0, bypassing the range test.
    /// </summary>
    private static void AllowGlobalChat(ILContext il)
    {
        ILCursor c = new ILCursor(il);
        if (!c.TryGotoNext(MoveType.Before, 
                x => x.MatchCall(out _),
                x => x.MatchLdfld<GameNetworkManager>("localPlayerController"),
                x => x.MatchCallvirt<Component>("get_transform"),
                x => x.MatchCallvirt<Transform>("get_position"),
                x => x.MatchLdarg(0),
                x => x.MatchLdfld<HUDManager>("playersManager"),
                x => x.MatchLdfld<StartOfRound>("allPlayerScripts")))
        {
            DiomedesPlugin.Logger.Error("Failed to patch HUDManager.AddPlayerChatMessageClientRpc (2) (1)");
            return;
        }
        
        // Kept so the branch can be emitted before the distance code, although the label is found
        // after it.
        int index = c.Index;
        ILLabel skipLabel = null;
        if (!c.TryGotoNext(MoveType.After,
                x => x.MatchLdcR4(25f),
                x => x.MatchBleUn(out _),
                x => x.MatchLdloc(0),
                x => x.MatchBrtrue(out skipLabel)))
        {
            DiomedesPlugin.Logger.Error("Failed to patch HUDManager.AddPlayerChatMessageClientRpc (2)");
            return;
        }

        c.Index = index;
        
        c.Emit(OpCodes.Call,
            AccessTools.Method(typeof(HUDManagerPatch), nameof(CheckSettingsForGlobalChat)));
        c.Emit(OpCodes.Brtrue_S, skipLabel);
    }

    /// <summary>
    /// Returns true only inside a match whose chat settings enable global chat.
    /// </summary>
    private static bool CheckSettingsForGlobalChat()
    {
        if (DiomedesPlugin.IsNotInMatch())
            return false;
        
        if (!DiomedesPlugin.CurrentMatch!.GameMode.ChatSettings.GlobalChat)
            return false;
        
        return true;
    }
    
    /// <summary>
    /// While shift is held, the original submit handler is skipped, so no message is sent.
    /// </summary>
    private static void CancelOnShift(On.HUDManager.orig_SubmitChat_performed orig, HUDManager self, InputAction.CallbackContext context)
    {
        if (shift_Action != null && shift_Action.IsPressed())
            return;
        orig(self, context);
    }

    /// <summary>
    /// Replaces the 4 in the less-than test ahead of the chatText update with 15. The branch is
    /// then taken for values up to 14 instead of up to 3.
    /// </summary>
    private static void AllowMoreMessageHistory(ILContext il)
    {
        ILCursor c = new ILCursor(il);
        if (!c.TryGotoNext(MoveType.Before,
                x => x.MatchLdcI4(4), 
                x => x.MatchBlt(out _),
                x => x.MatchLdarg(0),
                x => x.MatchLdfld<HUDManager>("chatText")))
        {
            DiomedesPlugin.Logger.Error("Failed to patch HUDManager.AddChatMessage (2) (1)");
            return;
        }
        c.Remove();
        c.Emit(OpCodes.Ldc_I4, 15);
    }
    
    /// <summary>
    /// Forces dontRepeat to false, whatever the caller passed.
    /// </summary>
    private static void AllowRepeatMessages(On.HUDManager.orig_AddChatMessage orig, HUDManager self, string chatMessage, string nameOfUserWhoTyped, int playerWhoSent, bool dontRepeat)
    {
        orig(self, chatMessage, nameOfUserWhoTyped, playerWhoSent, false);
    }
    
    /// <summary>
    /// The first edit lets a dead local player submit chat when dead talk is enabled, by branching
    /// to the alive path. The second raises the length-style limit in the bge test from 50 to 9999.
    /// </summary>
    private static void AdjustChatChecks(ILContext il)
    {
        ILCursor c = new ILCursor(il);
        ILLabel isAlive = null;
        if (!c.TryGotoNext(x => x.MatchLdarg(0), 
                x => x.MatchLdfld<HUDManager>("localPlayer"), // 2
                x => x.MatchLdfld<PlayerControllerB>("isPlayerDead"), // 3
                x => x.MatchBrfalse(out isAlive)))
        {
            DiomedesPlugin.Logger.Error("Failed to patch HUDManager.SubmitChat_performed (1)");
            return;
        }
        c.Emit(OpCodes.Call,
            AccessTools.Method(typeof(HUDManagerPatch), nameof(CheckSettingsForDeadTalk)));
        c.Emit(OpCodes.Brtrue_S, isAlive);
        
        if (!c.TryGotoNext(MoveType.Before, x => x.MatchLdcI4(50), 
                x => x.MatchBge(out _),
                x => x.MatchLdarg(0),
                x => x.MatchLdarg(0)))
        {
            DiomedesPlugin.Logger.Error("Failed to patch HUDManager.SubmitChat_performed (2)");
            return;
        }
        
        c.Remove();
        c.Emit(OpCodes.Ldc_I4, 9999);
    }
    
    /// <summary>
    /// Emitted IL calls this and feeds the bool result to brtrue. It must stay static,
    /// parameterless and bool-returning. It returns true only when a match exists and enables
    /// dead/alive talk.
    /// </summary>
    private static bool CheckSettingsForDeadTalk()
    {
        if (DiomedesPlugin.CurrentMatch == null)
            return false;
        if (!DiomedesPlugin.CurrentMatch.GameMode.ChatSettings.DeadAliveTalk)
            return false;
        return true;
    }
    
    private static void AddInGameDiomedesUI(On.HUDManager.orig_Awake orig, HUDManager self)
    {
        orig(self);

        if (shift_Action == null)
        {
            // Added to the Movement map and bound to the keyboard shift key path.
            shift_Action = self.playerActions.Movement.AddAction(   
                "me.valmetia.diomedes.Shift",
                InputActionType.Button,
                Keyboard.current.shiftKey.path);
        }

        // Together with the multi-line mode, this lets long and multi-line messages be typed, and
        // CancelOnShift uses shift to hold off sending.
        self.chatTextField.characterLimit = ushort.MaxValue;
        self.chatTextField.lineType= TMPro.TMP_InputField.LineType.MultiLineNewline;

        if (DiomedesPlugin.CurrentMatch != null)
        {
            // The match info UI is parented beside the first control tip line. It is created only
            // when Awake runs during a match.
            var matchInfoUI = Object.Instantiate(DiomedesPlugin.Assets.InGameDiomedesMatchInfoUI, self.controlTipLines[0].transform.parent);
            matchInfoUI.GetComponent<UI_MatchInfo>().Setup(DiomedesMenuManager.Logger, DiomedesPlugin.CurrentMatch);
        }
    }
    
    /// <summary>
    /// Outside a match the original runs unchanged. Inside one, the game mode is notified first.
    /// Knockout then skips the deadline display and updates the quota time directly.
    /// </summary>
    private static void OnPostQuotaAction(On.HUDManager.orig_DisplayNewDeadline orig, HUDManager self, int overtimeBonus)
    {
        if (DiomedesPlugin.CurrentMatch == null)
        {
            orig(self, overtimeBonus);
            return;
        }
        
        DiomedesPlugin.CurrentMatch.GameMode.OnPostQuota();

        if (DiomedesPlugin.CurrentMatch.GameModeType == GameModeType.Knockout)
        {
            DiomedesPlugin.CurrentMatch.GameMode.Logger.Debug("GameMode is knockout, so cancelling displaying the new deadline and manually forcing a current time update!");
            TimeOfDay.Instance.UpdateProfitQuotaCurrentTime();
        }
        else
        {
            orig(self, overtimeBonus);
        }
    }
    
}
