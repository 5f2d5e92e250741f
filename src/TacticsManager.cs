/*
 * Builds and holds a fixed set of five football formations and looks them up by name. Each
 * formation is defined by three 11-entry tables kept as instance fields: a Vector4 per player, a
 * Vector3 line-up spot per player and a role per player. Init passes these tables to the Formation
 * constructor under the names "442", "352", "532", "4411" and "4321". Init must run before
 * GetFormation is useful, because until then the list is empty and every lookup returns null.
 * After Init, GetFormation returns the formation whose name matches exactly, or the first one in
 * the list ("442") when no name matches.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Fitba
{
    /// <summary>
    /// Instances start with an empty list and nothing is loaded until Init is called, so a manager
    /// can be constructed first and filled later.
    /// </summary>
    public class TacticsManager
    {
        /// <summary>
        /// Public and mutable, so callers can add, remove or reorder entries. Index 0 matters
        /// because GetFormation falls back to it when no name matches. After Init the list holds
        /// 442, 352, 532, 4411 and 4321 in that order.
        /// </summary>
        public List<Formation> mFormations = new List<Formation>();

        /// <summary>
        /// Per-player Vector4 values for 352, in the same index order as ThreeFiveTwoLineUpPos and
        /// ThreeFiveTwoRoles. All components lie in 0..1, and in every entry of every table here X
        /// ≤ Z and Y ≤ W, so each value is laid out like the corners (X,Y)-(Z,W) of a box. Index 0
        /// is the narrow box 0.45–0.55 by 0.005–0.03, which every formation shares with the
        /// GoalKeeper role.
        /// </summary>
        Vector4[] ThreeFiveTwoPos = { new Vector4(0.45f, 0.005f, 0.55f, 0.03f),
                                          //defence
                                          new Vector4(0.2f, 0.2f, 0.4f, 0.7f),
                                          new Vector4(0.4f, 0.2f, 0.6f, 0.5f),
                                          new Vector4(0.6f, 0.2f, 0.8f, 0.5f),
                                          new Vector4(0.0f, 0.25f, 0.2f, 0.75f),
                                          new Vector4(0.2f, 0.25f, 0.4f, 0.75f),
                                          new Vector4(0.4f, 0.25f, 0.6f, 0.75f),
                                          new Vector4(0.6f, 0.25f, 0.8f, 0.75f),
                                          new Vector4(0.8f, 0.25f, 1.0f, 0.75f),
                                          //attack
                                          new Vector4(0.25f, 0.5f, 0.65f, 0.95f),
                                          new Vector4(0.35f, 0.4f, 0.85f, 0.9f)};

        /// <summary>
        /// Starting spots for 352 as (X, Y, 0); Z is 0 in every line-up table. Every spot in all
        /// five line-up tables has Y at most 0.48, even where its Vector4 box runs to 0.95. A spot
        /// need not fall inside its box: index 9 here starts at Y 0.48, while its box begins at Y
        /// 0.5.
        /// </summary>
        Vector3[] ThreeFiveTwoLineUpPos = { new Vector3(0.5f, 0.01f, 0.0f),
                                          //defence
                                          new Vector3(0.3f, 0.2f, 0.0f),
                                          new Vector3(0.5f, 0.2f, 0.0f),
                                          new Vector3(0.7f, 0.2f, 0.0f),
                                          new Vector3(0.1f, 0.35f, 0.0f),
                                          new Vector3(0.3f, 0.35f, 0.0f),
                                          new Vector3(0.5f, 0.35f, 0.0f),
                                          new Vector3(0.7f, 0.35f, 0.0f),
                                          new Vector3(0.9f, 0.35f, 0.0f),
                                          //attack
                                          new Vector3(0.45f, 0.48f, 0.0f),
                                          new Vector3(0.55f, 0.48f, 0.0f)};

        /// <summary>
        /// Eleven entries, like the two position tables, so index i of all three tables describes
        /// the same player. There is a sweeper between two centre-backs, and wing-backs at indices
        /// 4 and 8 whose boxes span X 0–0.2 and 0.8–1.0.
        /// </summary>
        Formation.ePlayerRoles[] ThreeFiveTwoRoles = { Formation.ePlayerRoles.GoalKeeper,
                                           //defence
                                           Formation.ePlayerRoles.CentreBack,
                                           Formation.ePlayerRoles.Sweeper,
                                           Formation.ePlayerRoles.CentreBack,
                                           Formation.ePlayerRoles.WingBack,
                                           Formation.ePlayerRoles.CentralMidfielder,
                                           Formation.ePlayerRoles.DefensiveMidfielder,
                                           Formation.ePlayerRoles.CentralMidfielder,
                                           Formation.ePlayerRoles.WingBack,
                                           //attack
                                           Formation.ePlayerRoles.TargetMan,
                                           Formation.ePlayerRoles.SupportStriker };

        /// <summary>
        /// Keeps the 352 layout but changes the back line. The wing-back boxes widen to X 0–0.3 and
        /// 0.7–1.0, and their Y range moves from 0.25–0.75 to 0.2–0.65. The outer centre-back boxes
        /// shift to 0.25–0.5 and 0.5–0.75.
        /// </summary>
        Vector4[] FiveThreeTwoPos = { new Vector4(0.45f, 0.005f, 0.55f, 0.03f),
                                          //defence
                                          new Vector4(0.25f, 0.2f, 0.5f, 0.7f),
                                          new Vector4(0.4f, 0.2f, 0.6f, 0.5f),
                                          new Vector4(0.5f, 0.2f, 0.75f, 0.5f),
                                          new Vector4(0.0f, 0.2f, 0.3f, 0.65f),
                                          new Vector4(0.2f, 0.25f, 0.4f, 0.75f),
                                          new Vector4(0.4f, 0.25f, 0.6f, 0.75f),
                                          new Vector4(0.6f, 0.25f, 0.8f, 0.75f),
                                          new Vector4(0.7f, 0.2f, 1.0f, 0.65f),
                                          //attack
                                          new Vector4(0.25f, 0.5f, 0.65f, 0.95f),
                                          new Vector4(0.35f, 0.4f, 0.85f, 0.9f)};

        /// <summary>
        /// Wing-backs at indices 4 and 8 start at Y 0.27 instead of 352's 0.35. This places them
        /// between the back three at 0.2 and the midfield three at 0.35. The outer centre-backs
        /// also close in to X 0.35 and 0.65.
        /// </summary>
        Vector3[] FiveThreeTwoLineUpPos = { new Vector3(0.5f, 0.01f, 0.0f),
                                          //defence
                                          new Vector3(0.35f, 0.2f, 0.0f),
                                          new Vector3(0.5f, 0.2f, 0.0f),
                                          new Vector3(0.65f, 0.2f, 0.0f),
                                          new Vector3(0.1f, 0.27f, 0.0f),
                                          new Vector3(0.3f, 0.35f, 0.0f),
                                          new Vector3(0.5f, 0.35f, 0.0f),
                                          new Vector3(0.7f, 0.35f, 0.0f),
                                          new Vector3(0.9f, 0.27f, 0.0f),
                                          //attack
                                          new Vector3(0.45f, 0.48f, 0.0f),
                                          new Vector3(0.55f, 0.48f, 0.0f)};

        /// <summary>
        /// Identical, entry for entry, to ThreeFiveTwoRoles, so 352 and 532 differ only in their
        /// position tables.
        /// </summary>
        Formation.ePlayerRoles[] FiveThreeTwoRoles = { Formation.ePlayerRoles.GoalKeeper,
                                           //defence
                                           Formation.ePlayerRoles.CentreBack,
                                           Formation.ePlayerRoles.Sweeper,
                                           Formation.ePlayerRoles.CentreBack,
                                           Formation.ePlayerRoles.WingBack,
                                           Formation.ePlayerRoles.CentralMidfielder,
                                           Formation.ePlayerRoles.DefensiveMidfielder,
                                           Formation.ePlayerRoles.CentralMidfielder,
                                           Formation.ePlayerRoles.WingBack,
                                           //attack
                                           Formation.ePlayerRoles.TargetMan,
                                           Formation.ePlayerRoles.SupportStriker };

        /// <summary>
        /// The four defenders and four midfielders sit in four 0.2-wide columns across X 0.1–0.9.
        /// The outer boxes (full backs at 1 and 4, wingers at 5 and 8) reach Y 0.7 and 0.85, while
        /// the central ones stop at 0.5 and 0.75. The attack boxes are the same as in 352.
        /// </summary>
        Vector4[] FourFourTwoPos = { new Vector4(0.45f, 0.005f, 0.55f, 0.03f),
                                          //defence
                                          new Vector4(0.1f, 0.2f, 0.3f, 0.7f),
                                          new Vector4(0.3f, 0.2f, 0.5f, 0.5f),
                                          new Vector4(0.5f, 0.2f, 0.7f, 0.5f),
                                          new Vector4(0.7f, 0.2f, 0.9f, 0.7f),
                                          new Vector4(0.1f, 0.25f, 0.3f, 0.85f),
                                          new Vector4(0.3f, 0.25f, 0.5f, 0.75f),
                                          new Vector4(0.5f, 0.25f, 0.7f, 0.75f),
                                          new Vector4(0.7f, 0.25f, 0.9f, 0.85f),
                                          //attack
                                          new Vector4(0.25f, 0.5f, 0.65f, 0.95f),
                                          new Vector4(0.35f, 0.4f, 0.85f, 0.9f)};

        /// <summary>
        /// The back four stand at Y 0.2 and the midfield four at 0.35, each at X 0.2, 0.4, 0.6 or
        /// 0.8, the centre of its 0.2-wide box. The two strikers stand side by side at X 0.45 and
        /// 0.55.
        /// </summary>
        Vector3[] FourFourTwoLineUpPos = { new Vector3(0.5f, 0.01f, 0.0f),
                                          //defence
                                          new Vector3(0.2f, 0.2f, 0.0f),
                                          new Vector3(0.4f, 0.2f, 0.0f),
                                          new Vector3(0.6f, 0.2f, 0.0f),
                                          new Vector3(0.8f, 0.2f, 0.0f),
                                          new Vector3(0.2f, 0.35f, 0.0f),
                                          new Vector3(0.4f, 0.35f, 0.0f),
                                          new Vector3(0.6f, 0.35f, 0.0f),
                                          new Vector3(0.8f, 0.35f, 0.0f),
                                          //attack
                                          new Vector3(0.45f, 0.48f, 0.0f),
                                          new Vector3(0.55f, 0.48f, 0.0f)};

        /// <summary>
        /// Follows the 442 box order: full backs in the outer columns with centre-backs inside,
        /// then wingers outside with central midfielders inside, then TargetMan and SupportStriker
        /// as in 352 and 532.
        /// </summary>
        Formation.ePlayerRoles[] FourFourTwoRoles = { Formation.ePlayerRoles.GoalKeeper,
                                           //defence
                                           Formation.ePlayerRoles.FullBack,
                                           Formation.ePlayerRoles.CentreBack,
                                           Formation.ePlayerRoles.CentreBack,
                                           Formation.ePlayerRoles.FullBack,
                                           Formation.ePlayerRoles.Winger,
                                           Formation.ePlayerRoles.CentralMidfielder,
                                           Formation.ePlayerRoles.CentralMidfielder,
                                           Formation.ePlayerRoles.Winger,
                                           //attack
                                           Formation.ePlayerRoles.TargetMan,
                                           Formation.ePlayerRoles.SupportStriker };

        /// <summary>
        /// Defence and midfield are copied from 442, and only the last two entries change. Index 9
        /// gets a wide box, 0.25–0.75 by 0.4–0.85, and index 10 a narrow central strip, 0.45–0.55,
        /// that reaches Y 0.95.
        /// </summary>
        Vector4[] FourFourOneOnePos = { new Vector4(0.45f, 0.005f, 0.55f, 0.03f),
                                          //defence
                                          new Vector4(0.1f, 0.2f, 0.3f, 0.7f),
                                          new Vector4(0.3f, 0.2f, 0.5f, 0.5f),
                                          new Vector4(0.5f, 0.2f, 0.7f, 0.5f),
                                          new Vector4(0.7f, 0.2f, 0.9f, 0.7f),
                                          new Vector4(0.1f, 0.25f, 0.3f, 0.85f),
                                          new Vector4(0.3f, 0.25f, 0.5f, 0.75f),
                                          new Vector4(0.5f, 0.25f, 0.7f, 0.75f),
                                          new Vector4(0.7f, 0.25f, 0.9f, 0.85f),
                                          //attack
                                          new Vector4(0.25f, 0.4f, 0.75f, 0.85f),
                                          new Vector4(0.45f, 0.5f, 0.55f, 0.95f)};

        /// <summary>
        /// The two forwards stand one behind the other on X 0.5, with index 9 at Y 0.44 and index
        /// 10 at 0.48, instead of 442's side-by-side pair.
        /// </summary>
        Vector3[] FourFourOneOneLineUpPos = { new Vector3(0.5f, 0.01f, 0.0f),
                                          //defence
                                          new Vector3(0.2f, 0.2f, 0.0f),
                                          new Vector3(0.4f, 0.2f, 0.0f),
                                          new Vector3(0.6f, 0.2f, 0.0f),
                                          new Vector3(0.8f, 0.2f, 0.0f),
                                          new Vector3(0.2f, 0.35f, 0.0f),
                                          new Vector3(0.4f, 0.35f, 0.0f),
                                          new Vector3(0.6f, 0.35f, 0.0f),
                                          new Vector3(0.8f, 0.35f, 0.0f),
                                          //attack
                                          new Vector3(0.5f, 0.44f, 0.0f),
                                          new Vector3(0.5f, 0.48f, 0.0f)};

        /// <summary>
        /// The striker roles swap order compared with 442. Index 9 is SupportStriker, paired with
        /// the wider, shallower box, and index 10 is TargetMan, paired with the narrow deep strip.
        /// </summary>
        Formation.ePlayerRoles[] FourFourOneOneRoles = { Formation.ePlayerRoles.GoalKeeper,
                                           //defence
                                           Formation.ePlayerRoles.FullBack,
                                           Formation.ePlayerRoles.CentreBack,
                                           Formation.ePlayerRoles.CentreBack,
                                           Formation.ePlayerRoles.FullBack,
                                           Formation.ePlayerRoles.Winger,
                                           Formation.ePlayerRoles.CentralMidfielder,
                                           Formation.ePlayerRoles.CentralMidfielder,
                                           Formation.ePlayerRoles.Winger,
                                           //attack
                                           Formation.ePlayerRoles.SupportStriker,
                                           Formation.ePlayerRoles.TargetMan };

        /// <summary>
        /// Only seven entries precede the attack group here, but the table still has 11 entries.
        /// Three midfield boxes cover X 0.2–0.8, followed by two side-by-side boxes at 0.1–0.5 and
        /// 0.5–0.9. Index 10 uses the same narrow strip as 4411.
        /// </summary>
        Vector4[] FourThreeTwoOnePos = { new Vector4(0.45f, 0.005f, 0.55f, 0.03f),
                                          //defence
                                          new Vector4(0.1f, 0.2f, 0.3f, 0.7f),
                                          new Vector4(0.3f, 0.2f, 0.5f, 0.5f),
                                          new Vector4(0.5f, 0.2f, 0.7f, 0.5f),
                                          new Vector4(0.7f, 0.2f, 0.9f, 0.7f),
                                          new Vector4(0.2f, 0.25f, 0.4f, 0.75f),
                                          new Vector4(0.4f, 0.25f, 0.6f, 0.75f),
                                          new Vector4(0.6f, 0.25f, 0.8f, 0.75f),
                                          //attack
                                          new Vector4(0.1f, 0.4f, 0.5f, 0.85f),
                                          new Vector4(0.5f, 0.4f, 0.9f, 0.85f),
                                          new Vector4(0.45f, 0.4f, 0.55f, 0.95f)};

        /// <summary>
        /// Three midfielders stand at Y 0.35 (X 0.3, 0.5, 0.7) and two forwards at Y 0.42, either
        /// side of centre. The lone striker stands at 0.48 on the centre line.
        /// </summary>
        Vector3[] FourThreeTwoOneLineUpPos = { new Vector3(0.5f, 0.01f, 0.0f),
                                          //defence
                                          new Vector3(0.2f, 0.2f, 0.0f),
                                          new Vector3(0.4f, 0.2f, 0.0f),
                                          new Vector3(0.6f, 0.2f, 0.0f),
                                          new Vector3(0.8f, 0.2f, 0.0f),
                                          new Vector3(0.3f, 0.35f, 0.0f),
                                          new Vector3(0.5f, 0.35f, 0.0f),
                                          new Vector3(0.7f, 0.35f, 0.0f),
                                          //attack
                                          new Vector3(0.4f, 0.42f, 0.0f),
                                          new Vector3(0.6f, 0.42f, 0.0f),
                                          new Vector3(0.5f, 0.48f, 0.0f)};

        /// <summary>
        /// Two SupportStriker entries at indices 8 and 9 match the two side boxes, and TargetMan
        /// stays last, as in 4411. The midfield trio matches 352, with a DefensiveMidfielder in the
        /// middle.
        /// </summary>
        Formation.ePlayerRoles[] FourThreeTwoOneRoles = { Formation.ePlayerRoles.GoalKeeper,
                                           //defence
                                           Formation.ePlayerRoles.FullBack,
                                           Formation.ePlayerRoles.CentreBack,
                                           Formation.ePlayerRoles.CentreBack,
                                           Formation.ePlayerRoles.FullBack,
                                           Formation.ePlayerRoles.CentralMidfielder,
                                           Formation.ePlayerRoles.DefensiveMidfielder,
                                           Formation.ePlayerRoles.CentralMidfielder,
                                           //attack
                                           Formation.ePlayerRoles.SupportStriker,
                                           Formation.ePlayerRoles.SupportStriker,
                                           Formation.ePlayerRoles.TargetMan };

        /// <summary>
        /// Appends one Formation per table set, and the first one added becomes the fallback in
        /// GetFormation. Nothing clears the list first, so a second call appends five more entries.
        /// Lookups still return the earlier copies, because the search stops at the first match.
        /// </summary>
        public void Init()
        {
            //create formations
            mFormations.Add(new Formation("442", FourFourTwoPos, FourFourTwoLineUpPos, FourFourTwoRoles));
            // These name strings are the keys GetFormation compares against, so callers must pass
            // exactly these spellings.
            mFormations.Add(new Formation("352", ThreeFiveTwoPos, ThreeFiveTwoLineUpPos, ThreeFiveTwoRoles));
            mFormations.Add(new Formation("532", FiveThreeTwoPos, FiveThreeTwoLineUpPos, FiveThreeTwoRoles));
            mFormations.Add(new Formation("4411", FourFourOneOnePos, FourFourOneOneLineUpPos, FourFourOneOneRoles));
            mFormations.Add(new Formation("4321", FourThreeTwoOnePos, FourThreeTwoOneLineUpPos, FourThreeTwoOneRoles));
        }

        /// <summary>
        /// Searches the list in order using string ==, which compares ordinally and
        /// case-sensitively. "442" matches, but "4-4-2" or " 442" do not. A null name matches
        /// nothing unless a stored name is also null.
        /// </summary>
        public Formation GetFormation(string FormationName)
        {
            foreach (Formation formation in mFormations)
            {
                if (formation.mName == FormationName)
                {
                    return formation;
                }
            }

            // Unknown names fall back to the first formation rather than failing. For example,
            // GetFormation("433") after Init returns the 442 formation. Callers can tell a
            // fallback from a real match only by checking mName.
            if(mFormations.Count > 0)
            {
                return mFormations[0];
            }
            // Reached only when the list is empty, for example before Init has run or after
            // callers have cleared mFormations.
            return null;
        }
    }
}
