/*
 * Supplies named screen, print and print-default colors for the kouteizu drawing area. Every
 * lookup builds a fresh map from the built-in defaults, then reads IMAGE_COLOR.csv from the option
 * folder. Each row overrides whichever of its three RGB column groups parse, and adds any name the
 * defaults lack. The parameterless overloads resolve the folder through KouteizuFolders, while the
 * others take it as an argument. Nothing is cached, so each call reads the file again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace ZalriTra.KzdLib.KzTools {
	/// <summary>
	/// IMAGE_COLOR.csv reader.
	/// IMAGE_COLOR.csv is in the option folder and allows Kouteizu to draw the kouteizu drawing area with specified colors.
	/// </summary>
	public static class ImageColorReader {
		/// <summary>
		/// Joined to the option folder in BuildImageColorMap, so only a file with this exact name
		/// directly in that folder is read.
		/// </summary>
		private const string FileName = "IMAGE_COLOR.csv";
		/// <summary>
		/// Column 0 of a row holds the name. Columns 1 to 3 hold the screen color, 4 to 6 the print
		/// color and 7 to 9 the print default color.
		/// </summary>
		private const int ScreenStart = 1;	// After "NAME"
		private const int PrintStart = 4;	// After "SCREEN_R, SCREEN_G, SCREEN_B"
		private const int PrintDefaultStart = 7;	// After "PRINT_R, PRINT_G, PRINT_B"

		public static ICollection<ImageColor> GetImageColors() {
			string optionFolder = KouteizuFolders.GetOptionFolder();
			return GetImageColors(optionFolder);
		}

		public static ICollection<ImageColor> GetImageColors(string optionFolder) {
			return BuildImageColorMap(optionFolder).Values;
		}

		public static ImageColor GetImageColor(string key) {
			string optionFolder = KouteizuFolders.GetOptionFolder();
			return GetImageColor(key, optionFolder);
		}

		/// <summary>
		/// Returns the default ImageColor value when the key is neither a built-in name nor a file
		/// row. The match is case-sensitive and untrimmed because the map uses the default string
		/// comparer.
		/// </summary>
		public static ImageColor GetImageColor(string key, string optionFolder) {
			Dictionary<string, ImageColor> map = BuildImageColorMap(optionFolder);
			ImageColor imageColor;
			map.TryGetValue(key, out imageColor);
			return imageColor;
		}

		/// <summary>
		/// Reads IMAGE_COLOR.csv and returns a map of kouteizu drawing area colors.
		/// This method is synchronous.
		/// </summary>
		private static Dictionary<string, ImageColor> BuildImageColorMap(string optionFolder) {
			// Starting from the defaults means a missing file, a failed read or a short row still
			// leaves every built-in name present.
			Dictionary<string, ImageColor> map = BuildDefaultImageColorMap();

			string path = Path.Combine(optionFolder, FileName);
			if (!File.Exists(path)) {
				return map;
			}

			try {
				foreach (string row in File.ReadAllLines(path)) {
					// A plain split ignores quotes and does not trim. A field such as " 12" still
					// parses because int.TryParse accepts surrounding spaces, but a name with
					// spaces becomes a different key.
					string[] values = row.Split(',');
					string key = values[0];
					// Blank lines give an empty first field and are skipped.
					if (string.IsNullOrEmpty(key)) {
						continue;
					}

					ImageColor c;
					// A name not among the defaults gets a new entry whose unparsed color groups
					// stay at the default Color.
					if (!map.TryGetValue(key, out c)) {
						c = new ImageColor { Name = key };
						map[key] = c;
					}

					Color screenColor;
					// For example, the row "EMPTY,10,20,30" has 4 fields. The screen triple
					// parses, but the print group needs 7 fields and is skipped, so EMPTY keeps
					// its default print colors.
					if (TryReadColor(values, ScreenStart, out screenColor)) {
						// Override screen color per file.
						c.ScreenColor = screenColor;
					}

					Color printColor;
					if (TryReadColor(values, PrintStart, out printColor)) {
						// Override print color per file.
						c.PrintColor = printColor;
					}

					Color printDefaultColor;
					if (TryReadColor(values, PrintDefaultStart, out printDefaultColor)) {
						// Override print default color per file.
						c.PrintDefaultColor = printDefaultColor;
					}
				}
			}
			catch (Exception) {
				// Keep the colors read so far.
			}
			return map;
		}

		private static bool TryReadColor(string[] values, int start, out Color color) {
			color = default(Color);

			// A group needs start + 3 fields, so the print default group at 7 needs at least 10
			// fields.
			if (values.Length < start + 3) {
				return false;
			}

			int r, g, b;
			// All three fields must parse, so one bad field leaves that whole group unchanged for
			// the row.
			if (int.TryParse(values[start], out r) &&
					int.TryParse(values[start + 1], out g) &&
					int.TryParse(values[start + 2], out b)) {
				// FromArgb throws for a component outside 0 to 255. Inside BuildImageColorMap that
				// exception ends the loop, so later rows are not read, while overrides from
				// earlier rows stay.
				color = Color.FromArgb(255, r, g, b);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Default imageColor list.
		/// This method is synchronous.
		/// </summary>
		public static ICollection<ImageColor> GetDefaultImageColors() {
			// Builds new entries on each call, independent of IMAGE_COLOR.csv and of any option
			// folder.
			return BuildDefaultImageColorMap().Values;
		}

		/// <summary>
		/// Lists every built-in name. Each name gets one opaque color used for screen, print and
		/// print default alike, until a file row overrides a group.
		/// </summary>
		private static Dictionary<string, ImageColor> BuildDefaultImageColorMap() {
			Dictionary<string, ImageColor> map = new Dictionary<string, ImageColor>();
			AddDefault(map, "EMPTY", 255, 255, 255);
			AddDefault(map, "CALENDAR_WORK", 255, 255, 245);
			AddDefault(map, "CALENDAR_REST", 192, 192, 255);
			AddDefault(map, "CALENDAR_HOLIDAY", 255, 192, 192);
			AddDefault(map, "CALENDAR_SERIAL", 255, 231, 213);
			AddDefault(map, "TREE_R", 64, 255, 159);
			AddDefault(map, "TREE_WBS1", 240, 240, 220);
			AddDefault(map, "TREE_WBS2", 255, 226, 213);
			AddDefault(map, "TREE_WBS3", 255, 255, 213);
			AddDefault(map, "TREE_WBS4", 213, 213, 255);
			AddDefault(map, "TREE_WBS5", 213, 255, 234);
			AddDefault(map, "TREE_WBS6", 255, 213, 234);
			AddDefault(map, "TREE_MSTONE", 255, 255, 255);
			AddDefault(map, "BTTL_BACKGROUND", 255, 255, 255);
			AddDefault(map, "BTTL_REVERSE", 192, 192, 192);
			AddDefault(map, "BTTL_REVERSE_GROUP", 192, 192, 192);
			AddDefault(map, "BTTL_SELECTABLE", 0, 255, 0);
			AddDefault(map, "BBODY_CNST_SS", 192, 192, 64);
			AddDefault(map, "BBODY_CNST_SF", 64, 192, 64);
			AddDefault(map, "BBODY_CNST_FS", 192, 64, 64);
			AddDefault(map, "BBODY_CNST_FF", 192, 64, 192);
			AddDefault(map, "BBODY_CNST_SS_LC", 192, 192, 64);
			AddDefault(map, "BBODY_CNST_SF_LC", 64, 192, 64);
			AddDefault(map, "BBODY_CNST_FS_LC", 192, 64, 64);
			AddDefault(map, "BBODY_CNST_FF_LC", 192, 64, 192);
			AddDefault(map, "BBODY_CNST_HIGHLIGHT", 0, 255, 255);
			AddDefault(map, "BBODY_CNST_CRITICAL", 255, 0, 0);
			AddDefault(map, "BBODY_CNST_NOT_CRITICAL", 0, 64, 0);
			AddDefault(map, "BBODY_CNST_LEADCDUC", 192, 192, 64);
			AddDefault(map, "BBODY_CNST_MSTONE", 0, 0, 255);
			AddDefault(map, "BBODY_CNST_HIDDEN", 192, 192, 192);
			AddDefault(map, "BBODY_CNSTGRP_SS", 0, 0, 255);
			AddDefault(map, "BBODY_CNSTGRP_SF", 0, 0, 255);
			AddDefault(map, "BBODY_CNSTGRP_FS", 0, 0, 255);
			AddDefault(map, "BBODY_CNSTGRP_FF", 0, 0, 255);
			AddDefault(map, "BBODY_CNSTGRP_SS_LC", 0, 0, 255);
			AddDefault(map, "BBODY_CNSTGRP_SF_LC", 0, 0, 255);
			AddDefault(map, "BBODY_CNSTGRP_FS_LC", 0, 0, 255);
			AddDefault(map, "BBODY_CNSTGRP_FF_LC", 0, 0, 255);
			AddDefault(map, "BBODY_CNSTGRP_HIGHLIGHT", 0, 255, 255);
			AddDefault(map, "BBODY_CNSTGRP_CRITICAL", 0, 0, 255);
			AddDefault(map, "BBODY_CNSTGRP_NOT_CRITICAL", 0, 0, 255);
			AddDefault(map, "BBODY_CNSTGRP_LEADCDUC", 0, 0, 255);
			AddDefault(map, "BBODY_CNSTGRP_MSTONE", 0, 0, 255);
			AddDefault(map, "BBODY_CNSTGRP_HIDDEN", 192, 192, 192);
			AddDefault(map, "BBODY_BAR_OVERLAP", 0, 192, 128);
			AddDefault(map, "BBODY_BAR_PUSHPIN", 32, 32, 0);
			AddDefault(map, "BBODY_BAR_PC", 0, 0, 0);
			AddDefault(map, "BBODY_VERTLINE", 192, 192, 192);
			AddDefault(map, "BBODY_VERTLINE_ROUGH", 96, 96, 96);
			AddDefault(map, "BBODY_CURSOR_A", 32, 128, 32);
			AddDefault(map, "BBODY_CURSOR_C", 64, 64, 64);
			AddDefault(map, "ABODY_BACKGROUND", 255, 255, 255);
			AddDefault(map, "ABODY_OVERLOAD", 255, 64, 64);
			AddDefault(map, "ABODY_UNDERLOAD", 64, 64, 255);
			AddDefault(map, "ABODY_AVAIL", 0, 128, 0);
			AddDefault(map, "ABODY_PLAN", 0, 255, 255);
			AddDefault(map, "ABODY_RESULT", 0, 0, 0);
			AddDefault(map, "AVAIL_BACKGROUND", 255, 255, 255);
			AddDefault(map, "AVAIL_GRAPH_AVAIL", 64, 255, 64);
			AddDefault(map, "AVAIL_GRAPH_REQUIRED", 128, 128, 128);
			AddDefault(map, "FLOWD_BACKGROUND", 192, 192, 255);
			AddDefault(map, "DENY_ACCESS_GROUP", 192, 192, 192);
			AddDefault(map, "DENY_ACCESS_LEAF", 220, 220, 220);
			AddDefault(map, "SHRINK_BORDER_COLOR", 255, 0, 0);
			AddDefault(map, "BBODY_BAR_PLAN_HIGHLIGHT", 0, 150, 255);
			return map;
		}

		private static void AddDefault(Dictionary<string, ImageColor> map, string name, int r, int g, int b) {
			Color color = Color.FromArgb(255, r, g, b);
			// Indexer assignment means a repeated name replaces the earlier entry instead of
			// throwing as Add would.
			map[name] = new ImageColor {
				Name = name,
				ScreenColor = color,
				PrintColor = color,
				PrintDefaultColor = color
			};
		}
	}
}
