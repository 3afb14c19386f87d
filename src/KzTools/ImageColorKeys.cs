/*
 * Supplies a fixed set of string constants, each valued with exactly its own identifier, grouped
 * by name prefix into calendar, tree, BTTL, BBODY, ABODY, AVAIL and FLOWD sets, plus a few keys
 * with no prefix. The class holds no state and no methods; callers refer to the constants by name.
 */
namespace ZalriTra.KzdLib.KzTools
{
   /// <summary>
   /// Because these are const fields, their values are copied into calling assemblies at compile
   /// time, so changing a value requires recompiling every consumer.
   /// </summary>
   public static class ImageColorKeys
    {

        /// <summary>
        /// The value is the word EMPTY, not an empty string, so it compares unequal to
        /// string.Empty.
        /// </summary>
        public const string EMPTY = "EMPTY";


        /// <summary>
        /// Starts the CALENDAR_ set of four keys: WORK, REST, HOLIDAY and SERIAL.
        /// </summary>
        public const string CALENDAR_WORK = "CALENDAR_WORK";


        public const string CALENDAR_REST = "CALENDAR_REST";

        public const string CALENDAR_HOLIDAY = "CALENDAR_HOLIDAY";

        public const string CALENDAR_SERIAL = "CALENDAR_SERIAL";

        public const string TREE_R = "TREE_R";

        /// <summary>
        /// The WBS keys run from 1 to 6 with no gaps: TREE_WBS followed by a digit from 1 to 6
        /// spells each of them, while 0 or 7 spells none.
        /// </summary>
        public const string TREE_WBS1 = "TREE_WBS1";

        public const string TREE_WBS2 = "TREE_WBS2";

        public const string TREE_WBS3 = "TREE_WBS3";

        public const string TREE_WBS4 = "TREE_WBS4";

        public const string TREE_WBS5 = "TREE_WBS5";

        public const string TREE_WBS6 = "TREE_WBS6";

        public const string TREE_MSTONE = "TREE_MSTONE";




        /// <summary>
        /// Four BTTL_ keys; REVERSE_GROUP is the only one with a group variant.
        /// </summary>
        public const string BTTL_BACKGROUND = "BTTL_BACKGROUND";

        public const string BTTL_REVERSE = "BTTL_REVERSE";
        public const string BTTL_REVERSE_GROUP = "BTTL_REVERSE_GROUP";

        public const string BTTL_SELECTABLE = "BTTL_SELECTABLE";
        
        
        
        
        
        /// <summary>
        /// The first four CNST keys end in SS, SF, FS and FF; the _LC keys that follow repeat the
        /// same four suffixes.
        /// </summary>
        public const string BBODY_CNST_SS = "BBODY_CNST_SS";

        public const string BBODY_CNST_SF = "BBODY_CNST_SF";

        public const string BBODY_CNST_FS = "BBODY_CNST_FS";

        public const string BBODY_CNST_FF = "BBODY_CNST_FF";



        public const string BBODY_CNST_SS_LC = "BBODY_CNST_SS_LC";

        public const string BBODY_CNST_SF_LC = "BBODY_CNST_SF_LC";

        public const string BBODY_CNST_FS_LC = "BBODY_CNST_FS_LC";

        public const string BBODY_CNST_FF_LC = "BBODY_CNST_FF_LC";



        public const string BBODY_CNST_HIGHLIGHT = "BBODY_CNST_HIGHLIGHT";

        public const string BBODY_CNST_CRITICAL = "BBODY_CNST_CRITICAL";

        public const string BBODY_CNST_NOT_CRITICAL = "BBODY_CNST_NOT_CRITICAL";

        public const string BBODY_CNST_LEADCDUC = "BBODY_CNST_LEADCDUC";

        public const string BBODY_CNST_MSTONE = "BBODY_CNST_MSTONE";

        public const string BBODY_CNST_HIDDEN = "BBODY_CNST_HIDDEN";




        /// <summary>
        /// The CNSTGRP set repeats all fourteen CNST suffixes one for one, so replacing CNST_ with
        /// CNSTGRP_ in any CNST key yields a declared key, e.g. BBODY_CNST_SS becomes
        /// BBODY_CNSTGRP_SS.
        /// </summary>
        public const string BBODY_CNSTGRP_SS = "BBODY_CNSTGRP_SS";

        public const string BBODY_CNSTGRP_SF = "BBODY_CNSTGRP_SF";

        public const string BBODY_CNSTGRP_FS = "BBODY_CNSTGRP_FS";

        public const string BBODY_CNSTGRP_FF = "BBODY_CNSTGRP_FF";



        public const string BBODY_CNSTGRP_SS_LC = "BBODY_CNSTGRP_SS_LC";

        public const string BBODY_CNSTGRP_SF_LC = "BBODY_CNSTGRP_SF_LC";

        public const string BBODY_CNSTGRP_FS_LC = "BBODY_CNSTGRP_FS_LC";

        public const string BBODY_CNSTGRP_FF_LC = "BBODY_CNSTGRP_FF_LC";



        public const string BBODY_CNSTGRP_HIGHLIGHT = "BBODY_CNSTGRP_HIGHLIGHT";

        public const string BBODY_CNSTGRP_CRITICAL = "BBODY_CNSTGRP_CRITICAL";

        public const string BBODY_CNSTGRP_NOT_CRITICAL = "BBODY_CNSTGRP_NOT_CRITICAL";

        public const string BBODY_CNSTGRP_LEADCDUC = "BBODY_CNSTGRP_LEADCDUC";

        public const string BBODY_CNSTGRP_MSTONE = "BBODY_CNSTGRP_MSTONE";

        public const string BBODY_CNSTGRP_HIDDEN = "BBODY_CNSTGRP_HIDDEN";




        /// <summary>
        /// Three BBODY_BAR_ keys sit here; a fourth, BBODY_BAR_PLAN_HIGHLIGHT, is declared at the
        /// end of the class.
        /// </summary>
        public const string BBODY_BAR_OVERLAP = "BBODY_BAR_OVERLAP";

        public const string BBODY_BAR_PUSHPIN = "BBODY_BAR_PUSHPIN";

        public const string BBODY_BAR_PC = "BBODY_BAR_PC";



        public const string BBODY_VERTLINE = "BBODY_VERTLINE";

        public const string BBODY_VERTLINE_ROUGH = "BBODY_VERTLINE_ROUGH";



        public const string BBODY_CURSOR_A = "BBODY_CURSOR_A";

        public const string BBODY_CURSOR_C = "BBODY_CURSOR_C";








        /// <summary>
        /// ABODY_, AVAIL_, BTTL_ and FLOWD_ each have their own BACKGROUND key, so the prefix
        /// decides which background is meant.
        /// </summary>
        public const string ABODY_BACKGROUND = "ABODY_BACKGROUND";

        public const string ABODY_OVERLOAD = "ABODY_OVERLOAD";

        public const string ABODY_UNDERLOAD = "ABODY_UNDERLOAD";

        public const string ABODY_AVAIL = "ABODY_AVAIL";

        public const string ABODY_PLAN = "ABODY_PLAN";

        public const string ABODY_RESULT = "ABODY_RESULT";



        public const string AVAIL_BACKGROUND = "AVAIL_BACKGROUND";

        public const string AVAIL_GRAPH_AVAIL = "AVAIL_GRAPH_AVAIL";

        public const string AVAIL_GRAPH_REQUIRED = "AVAIL_GRAPH_REQUIRED";





        public const string FLOWD_BACKGROUND = "FLOWD_BACKGROUND";

        /// <summary>
        /// The two DENY_ACCESS keys and SHRINK_BORDER_COLOR carry no group prefix.
        /// </summary>
        public const string DENY_ACCESS_GROUP = "DENY_ACCESS_GROUP";

        public const string DENY_ACCESS_LEAF = "DENY_ACCESS_LEAF";

        public const string SHRINK_BORDER_COLOR = "SHRINK_BORDER_COLOR";

        public const string BBODY_BAR_PLAN_HIGHLIGHT = "BBODY_BAR_PLAN_HIGHLIGHT";


        
    }
}
