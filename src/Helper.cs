/*
 * Moves state back and forth between the shared GameManager and an ink Story, using string-named
 * ink variables. SetGlobalNPCVariables copies the manager's contact flags and the VonP-style pair
 * flags into the story. It then registers one observer per variable, so later writes by the ink
 * script flow back into the same manager fields; EndGame is only read back and never written in.
 * SetInventoryVariables writes the hero's first three inventory entries and each registered NPC's
 * held item as enum-name strings, and GetTag turns such a string back into an InkTags value. Each
 * C# name is matched to its ink variable only by that exact string.
 */
using Ink.Runtime;
using TMPro;
using UnityEngine;

namespace PELTAVAN
{
    /// <summary>
    /// Stateless helpers. Both Story extensions read GameManager.Instance at call time, so the
    /// manager must exist before a story is set up.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Parses an ink tag or item name into InkTags. Enum.TryParse here is case-sensitive and
        /// also accepts numeric text, which parses to that underlying value whether or not a member
        /// has it. Null or unmatched text logs an error and falls through to None.
        /// </summary>
        public static InkTags GetTag(string tagString)
        {
            if (System.Enum.TryParse(tagString, out InkTags value))
            {
                return value;
            }
            Debug.LogError("No tag found for: " + tagString);
            // None doubles as the "no match" result, so a caller sees the same value for the
            // literal text "None" and for unparseable text.
            return InkTags.None;
        }

        /// <summary>
        /// Call this on a freshly built Story before it is continued. All initial assignments run
        /// first, while no observers exist yet, so pushing the manager's values in does not echo
        /// back through the callbacks below. Each call registers a full new set of observers on the
        /// given story; NPC.LoadStory calls it on each newly built Story.
        /// </summary>
        public static void SetGlobalNPCVariables(this Ink.Runtime.Story story)
        {
            // Every observer closure below captures this reference, so callbacks write to the
            // manager that existed at registration, even if GameManager.Instance later points
            // elsewhere.
            var manager = GameManager.Instance;

            // Contact flags use the InkTags member name as the ink variable name, so
            // InkTags.Villain binds to the variable "Villain". Renaming an enum member therefore
            // renames the ink variable it binds to.
            story.variablesState[InkTags.Villain.ToString()] = manager.ContactVillain;
            story.variablesState[InkTags.Prisoner.ToString()] = manager.ContactPrisoner;
            story.variablesState[InkTags.LackeyOne.ToString()] = manager.ContactLackeyOne;
            story.variablesState[InkTags.LackeyTwo.ToString()] = manager.ContactLackeyTwo;
            story.variablesState[InkTags.LackeyThree.ToString()] = manager.ContactLackeyThree;
            story.variablesState[InkTags.SecondPlayer.ToString()] = manager.ContactSecondPlayer;
            story.variablesState[InkTags.CutHero.ToString()] = manager.ContactCutHero;
            story.variablesState[InkTags.WashingMachine.ToString()] = manager.ContactWashingMachine;

            // Washed is written here and observed at the end, so it travels both ways like the
            // contact flags.
            story.variablesState["Washed"] = manager.Washed;

            //Init story variable states
            story.variablesState["VonP"] = manager.VonP;
            story.variablesState["VonL1"] = manager.VonL1;
            story.variablesState["VonL2"] = manager.VonL2;
            story.variablesState["VonL3"] = manager.VonL3;
            story.variablesState["VonSP"] = manager.VonSP;
            story.variablesState["VonCH"] = manager.VonCH;
            story.variablesState["VonWM"] = manager.VonWM;

            // Each block uses one name prefix paired with each of the other seven prefixes: seven
            // assignments per block, and no prefix is paired with itself.
            story.variablesState["PonV"] = manager.PonV;
            story.variablesState["PonL1"] = manager.PonL1;
            story.variablesState["PonL2"] = manager.PonL2;
            story.variablesState["PonL3"] = manager.PonL3;
            story.variablesState["PonSP"] = manager.PonSP;
            story.variablesState["PonCH"] = manager.PonCH;
            story.variablesState["PonWM"] = manager.PonWM;

            // The L1, L2 and L3 blocks each skip their own prefix, so names such as L1onL1 are
            // neither set nor observed here.
            story.variablesState["L1onV"] = manager.L1onV;
            story.variablesState["L1onP"] = manager.L1onP;
            story.variablesState["L1onL2"] = manager.L1onL2;
            story.variablesState["L1onL3"] = manager.L1onL3;
            story.variablesState["L1onSP"] = manager.L1onSP;
            story.variablesState["L1onCH"] = manager.L1onCH;
            story.variablesState["L1onWM"] = manager.L1onWM;

            story.variablesState["L2onV"] = manager.L2onV;
            story.variablesState["L2onP"] = manager.L2onP;
            story.variablesState["L2onL1"] = manager.L2onL1;
            story.variablesState["L2onL3"] = manager.L2onL3;
            story.variablesState["L2onSP"] = manager.L2onSP;
            story.variablesState["L2onCH"] = manager.L2onCH;
            story.variablesState["L2onWM"] = manager.L2onWM;

            story.variablesState["L3onV"] = manager.L3onV;
            story.variablesState["L3onP"] = manager.L3onP;
            story.variablesState["L3onL1"] = manager.L3onL1;
            story.variablesState["L3onL2"] = manager.L3onL2;
            story.variablesState["L3onSP"] = manager.L3onSP;
            story.variablesState["L3onCH"] = manager.L3onCH;
            story.variablesState["L3onWM"] = manager.L3onWM;

            story.variablesState["SPonV"] = manager.SPonV;
            story.variablesState["SPonP"] = manager.SPonP;
            story.variablesState["SPonL1"] = manager.SPonL1;
            story.variablesState["SPonL2"] = manager.SPonL2;
            story.variablesState["SPonL3"] = manager.SPonL3;
            story.variablesState["SPonCH"] = manager.SPonCH;
            story.variablesState["SPonWM"] = manager.SPonWM;

            story.variablesState["CHonV"] = manager.CHonV;
            story.variablesState["CHonP"] = manager.CHonP;
            story.variablesState["CHonL1"] = manager.CHonL1;
            story.variablesState["CHonL2"] = manager.CHonL2;
            story.variablesState["CHonL3"] = manager.CHonL3;
            story.variablesState["CHonSP"] = manager.CHonSP;
            story.variablesState["CHonWM"] = manager.CHonWM;

            // This is the last of the eight pair blocks, making 56 pair flags in total, each
            // mirrored by one observer below.
            story.variablesState["WMonV"] = manager.WMonV;
            story.variablesState["WMonP"] = manager.WMonP;
            story.variablesState["WMonL1"] = manager.WMonL1;
            story.variablesState["WMonL2"] = manager.WMonL2;
            story.variablesState["WMonL3"] = manager.WMonL3;
            story.variablesState["WMonSP"] = manager.WMonSP;
            story.variablesState["WMonCH"] = manager.WMonCH;

            //Set Observables 
            story.ObserveVariable(InkTags.Villain.ToString(), delegate (string arg, object value) 
            {
                // Ink hands the new value over as a boxed object. The cast unboxes it as int and
                // throws if the boxed value is of another type. Only exactly 1 counts as true, so
                // 0, 2 or -1 all become false. The callback runs when the ink script assigns the
                // variable, which is how dialogue updates the manager.
                manager.ContactVillain = (int)value == 1;
            });

            // Every contact observer repeats the same pattern: the ink name comes from the InkTags
            // member, and only the value 1 sets the matching manager flag true.
            story.ObserveVariable(InkTags.Prisoner.ToString(), delegate (string arg, object value)
            {
                manager.ContactPrisoner = (int)value == 1;
            });

            story.ObserveVariable(InkTags.LackeyOne.ToString(), delegate (string arg, object value)
            {
                manager.ContactLackeyOne = (int)value == 1;
            });

            story.ObserveVariable(InkTags.LackeyTwo.ToString(), delegate (string arg, object value)
            {
                manager.ContactLackeyTwo = (int)value == 1;
            });

            story.ObserveVariable(InkTags.LackeyThree.ToString(), delegate (string arg, object value)
            {
                manager.ContactLackeyThree = (int)value == 1;
            });

            story.ObserveVariable(InkTags.SecondPlayer.ToString(), delegate (string arg, object value)
            {
                manager.ContactSecondPlayer = (int)value == 1;
            });

            story.ObserveVariable(InkTags.CutHero.ToString(), delegate (string arg, object value)
            {
                manager.ContactCutHero = (int)value == 1;
            });

            story.ObserveVariable(InkTags.WashingMachine.ToString(), delegate (string arg, object value)
            {
                manager.ContactWashingMachine = (int)value == 1;
            });

            // The pair observers mirror the assignment blocks above one-for-one and in the same
            // order. Adding a flag needs both an assignment and an observer, or only one direction
            // of the sync will carry it.
            story.ObserveVariable("VonP", delegate (string arg, object value)
            {
                manager.VonP = (int)value == 1;
            });

            story.ObserveVariable("VonL1", delegate (string arg, object value)
            {
                manager.VonL1 = (int)value == 1;
            });

            story.ObserveVariable("VonL2", delegate (string arg, object value)
            {
                manager.VonL2 = (int)value == 1;
            });

            story.ObserveVariable("VonL3", delegate (string arg, object value)
            {
                manager.VonL3 = (int)value == 1;
            });

            story.ObserveVariable("VonSP", delegate (string arg, object value)
            {
                manager.VonSP = (int)value == 1;
            });

            story.ObserveVariable("VonCH", delegate (string arg, object value)
            {
                manager.VonCH = (int)value == 1;
            });

            story.ObserveVariable("VonWM", delegate (string arg, object value)
            {
                manager.VonWM = (int)value == 1;
            });

            story.ObserveVariable("PonV", delegate (string arg, object value)
            {
                manager.PonV = (int)value == 1;
            });

            story.ObserveVariable("PonL1", delegate (string arg, object value)
            {
                manager.PonL1 = (int)value == 1;
            });

            story.ObserveVariable("PonL2", delegate (string arg, object value)
            {
                manager.PonL2 = (int)value == 1;
            });

            story.ObserveVariable("PonL3", delegate (string arg, object value)
            {
                manager.PonL3 = (int)value == 1;
            });

            story.ObserveVariable("PonSP", delegate (string arg, object value)
            {
                manager.PonSP = (int)value == 1;
            });

            story.ObserveVariable("PonCH", delegate (string arg, object value)
            {
                manager.PonCH = (int)value == 1;
            });

            story.ObserveVariable("PonWM", delegate (string arg, object value)
            {
                manager.PonWM = (int)value == 1;
            });

            story.ObserveVariable("L1onV", delegate (string arg, object value)
            {
                manager.L1onV = (int)value == 1;
            });

            story.ObserveVariable("L1onP", delegate (string arg, object value)
            {
                manager.L1onP = (int)value == 1;
            });

            story.ObserveVariable("L1onL2", delegate (string arg, object value)
            {
                manager.L1onL2 = (int)value == 1;
            });

            story.ObserveVariable("L1onL3", delegate (string arg, object value)
            {
                manager.L1onL3 = (int)value == 1;
            });

            story.ObserveVariable("L1onSP", delegate (string arg, object value)
            {
                manager.L1onSP = (int)value == 1;
            });

            story.ObserveVariable("L1onCH", delegate (string arg, object value)
            {
                manager.L1onCH = (int)value == 1;
            });

            story.ObserveVariable("L1onWM", delegate (string arg, object value)
            {
                manager.L1onWM = (int)value == 1;
            });

            story.ObserveVariable("L2onV", delegate (string arg, object value)
            {
                manager.L2onV = (int)value == 1;
            });

            story.ObserveVariable("L2onP", delegate (string arg, object value)
            {
                manager.L2onP = (int)value == 1;
            });

            story.ObserveVariable("L2onL1", delegate (string arg, object value)
            {
                manager.L2onL1 = (int)value == 1;
            });

            story.ObserveVariable("L2onL3", delegate (string arg, object value)
            {
                manager.L2onL3 = (int)value == 1;
            });

            story.ObserveVariable("L2onSP", delegate (string arg, object value)
            {
                manager.L2onSP = (int)value == 1;
            });

            story.ObserveVariable("L2onCH", delegate (string arg, object value)
            {
                manager.L2onCH = (int)value == 1;
            });

            story.ObserveVariable("L2onWM", delegate (string arg, object value)
            {
                manager.L2onWM = (int)value == 1;
            });

            story.ObserveVariable("L3onV", delegate (string arg, object value)
            {
                manager.L3onV = (int)value == 1;
            });

            story.ObserveVariable("L3onP", delegate (string arg, object value)
            {
                manager.L3onP = (int)value == 1;
            });

            story.ObserveVariable("L3onL1", delegate (string arg, object value)
            {
                manager.L3onL1 = (int)value == 1;
            });

            story.ObserveVariable("L3onL2", delegate (string arg, object value)
            {
                manager.L3onL2 = (int)value == 1;
            });

            story.ObserveVariable("L3onSP", delegate (string arg, object value)
            {
                manager.L3onSP = (int)value == 1;
            });

            story.ObserveVariable("L3onCH", delegate (string arg, object value)
            {
                manager.L3onCH = (int)value == 1;
            });

            story.ObserveVariable("L3onWM", delegate (string arg, object value)
            {
                manager.L3onWM = (int)value == 1;
            });

            story.ObserveVariable("SPonV", delegate (string arg, object value)
            {
                manager.SPonV = (int)value == 1;
            });

            story.ObserveVariable("SPonP", delegate (string arg, object value)
            {
                manager.SPonP = (int)value == 1;
            });

            story.ObserveVariable("SPonL1", delegate (string arg, object value)
            {
                manager.SPonL1 = (int)value == 1;
            });

            story.ObserveVariable("SPonL2", delegate (string arg, object value)
            {
                manager.SPonL2 = (int)value == 1;
            });

            story.ObserveVariable("SPonL3", delegate (string arg, object value)
            {
                manager.SPonL3 = (int)value == 1;
            });

            story.ObserveVariable("SPonCH", delegate (string arg, object value)
            {
                manager.SPonCH = (int)value == 1;
            });

            story.ObserveVariable("SPonWM", delegate (string arg, object value)
            {
                manager.SPonWM = (int)value == 1;
            });

            story.ObserveVariable("CHonV", delegate (string arg, object value)
            {
                manager.CHonV = (int)value == 1;
            });

            story.ObserveVariable("CHonP", delegate (string arg, object value)
            {
                manager.CHonP = (int)value == 1;
            });

            story.ObserveVariable("CHonL1", delegate (string arg, object value)
            {
                manager.CHonL1 = (int)value == 1;
            });

            story.ObserveVariable("CHonL2", delegate (string arg, object value)
            {
                manager.CHonL2 = (int)value == 1;
            });

            story.ObserveVariable("CHonL3", delegate (string arg, object value)
            {
                manager.CHonL3 = (int)value == 1;
            });

            story.ObserveVariable("CHonSP", delegate (string arg, object value)
            {
                manager.CHonSP = (int)value == 1;
            });

            story.ObserveVariable("CHonWM", delegate (string arg, object value)
            {
                manager.CHonWM = (int)value == 1;
            });

            story.ObserveVariable("WMonV", delegate (string arg, object value)
            {
                manager.WMonV = (int)value == 1;
            });

            story.ObserveVariable("WMonP", delegate (string arg, object value)
            {
                manager.WMonP = (int)value == 1;
            });

            story.ObserveVariable("WMonL1", delegate (string arg, object value)
            {
                manager.WMonL1 = (int)value == 1;
            });

            story.ObserveVariable("WMonL2", delegate (string arg, object value)
            {
                manager.WMonL2 = (int)value == 1;
            });

            story.ObserveVariable("WMonL3", delegate (string arg, object value)
            {
                manager.WMonL3 = (int)value == 1;
            });

            story.ObserveVariable("WMonSP", delegate (string arg, object value)
            {
                manager.WMonSP = (int)value == 1;
            });

            story.ObserveVariable("WMonCH", delegate (string arg, object value)
            {
                manager.WMonCH = (int)value == 1;
            });

            // EndGame has no matching assignment above. The story starts with whatever value the
            // ink script declares, and only its later changes reach the manager. Player's
            // dialogue-complete callback reads this flag to decide whether to start the outro.
            story.ObserveVariable("EndGame", delegate (string arg, object value)
            {
                manager.EndGame = (int)value == 1;
            });

            // Registration order does not affect the result, because each observer writes a
            // different manager field.
            story.ObserveVariable("Washed", delegate (string arg, object value)
            {
                manager.Washed = (int)value == 1;
            });
        }

        /// <summary>
        /// Writes every registered NPC's held item, not just one NPC's. It registers no observers,
        /// so item changes made in ink are not copied back by this method.
        /// </summary>
        public static void SetInventoryVariables(this Ink.Runtime.Story story)
        {
            // Indexes 0, 1 and 2 directly, so the player must hold at least three entries or the
            // List indexer throws ArgumentOutOfRangeException. Each value is stored as its enum
            // name string.
            story.variablesState["HeroInv1"] = GameManager.Instance.CurrentPlayer.PlayerInventory[0].ToString();
            story.variablesState["HeroInv2"] = GameManager.Instance.CurrentPlayer.PlayerInventory[1].ToString();
            story.variablesState["HeroInv3"] = GameManager.Instance.CurrentPlayer.PlayerInventory[2].ToString();

            // Iterates GameManager's NPC collection, which each NPC joins in its own Start. NPCs
            // whose Start has not yet run are therefore not written.
            foreach (var npc in GameManager.Instance.NPCList.Values)
            {
                // The variable name is the NPC's ID name plus "Inv", so ID Villain gives
                // "VillainInv". Two NPCs sharing an ID write the same variable, and the later one
                // in iteration wins.
                string npcName = npc.ID.ToString() + "Inv";
                story.variablesState[npcName] = npc.CurrentInventoryItem.ToString();
            }
        }
    }
}
