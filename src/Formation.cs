/*
 * Stores one named team formation: for each of eleven players a position, a line-up position and a
 * role, copied in from the caller's arrays when the formation is built.
 */
using System;
using Microsoft.Xna.Framework;

namespace Fitba
{
    // Defines the formation to use and the names of the formations
    public class Formation
    {
        public String mName;
        public enum ePlayerRoles
        {
            TargetMan,
            SupportStriker,
            OnTheShoulderPredator,
            Winger,
            CentralMidfielder,
            DefensiveMidfielder,
            AttackingMidfielder,
            Sweeper,
            CentreBack,
            FullBack,
            WingBack,
            Libero,
            GoalKeeper,
            Referee,
            Linesman
        };

        /// <summary>
        /// Display names indexed by the integer value of ePlayerRoles, so the order must match the
        /// enum; Referee and Linesman have no entry.
        /// </summary>
        static public string[] RoleNames = new string[]
        {
            "Target Man" ,
            "Support Striker" ,
            "Predator" ,
            "Winger" ,
            "Central Midfielder" ,
            "Defensive Midfielder" ,
            "Attacking Midfielder" ,
            "Sweeper" ,
            "Centre Back" ,
            "Full Back" ,
            "Wing Back" ,
            "Libero" ,
            "Goalkeeper"
        };

        public Vector4[] mPlayerPos;
        public Vector3[] mPlayerLineUpPos;
        public ePlayerRoles[] mPlayerRoles;

        public Formation(String Name, Vector4[] Pos, Vector3[]LineUpPos, ePlayerRoles[] Roles)
        {
            // Setup the formation
            mName = Name;
            // Fresh arrays of exactly eleven are filled element by element, so later edits to the
            // caller's arrays do not reach this formation.
            mPlayerPos = new Vector4[11];
            mPlayerLineUpPos = new Vector3[11];
            mPlayerRoles = new ePlayerRoles[11];
            // Each input array needs at least eleven elements or the copy throws
            // IndexOutOfRangeException; extra elements are ignored.
            for (int i = 0; i < 11; i++)
            {
                mPlayerPos[i] = Pos[i];
                mPlayerLineUpPos[i] = LineUpPos[i];
                mPlayerRoles[i] = Roles[i];
            }

        }
    }
}
