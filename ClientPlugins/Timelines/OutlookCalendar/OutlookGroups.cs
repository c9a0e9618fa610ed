/*
 * Holds the groups that imported appointments can be assigned to, one of which is the current
 * default. The importer fills it with groups built from category names, makes each calendar's
 * group the default in turn, and then asks GetGroup for each item's group by its category string.
 * MapOutlookColorToColor turns a category colour index into a packed RGB value from an embedded
 * table.
 */
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookGroups : List<Group>
{
    /// <summary>
    /// The default group is also a member of the list; SetDefaultGroup removes the old one before
    /// adding the new, so the defaults do not pile up across calendars.
    /// </summary>
    Group defaultGroup;

    public Group DefaultGroup => defaultGroup;

    public void SetDefaultGroup(Group defaultGroup)
    {
        // On the first call defaultGroup is null, so nothing is removed; the new default is always
        // appended at the end of the list.
        if(Contains(this.defaultGroup))
        {
            Remove(this.defaultGroup);
        }
        this.defaultGroup = defaultGroup;
        Add(this.defaultGroup);
    }

    /// <summary>
    /// Accepts indices 0 to 25, each mapped to red, green and blue bytes read from EmbeddedData and
    /// packed by Tools.ColorToRgb; any other index throws a TranslatableMessageException.
    /// </summary>
    public static int MapOutlookColorToColor(int outlookColor)
    {
        return outlookColor switch
        {
            0 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(4), (byte)EmbeddedData.GetInt32(5), (byte)EmbeddedData.GetInt32(6)),
            1 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(7), (byte)EmbeddedData.GetInt32(8), (byte)EmbeddedData.GetInt32(9)),
            2 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(10), (byte)EmbeddedData.GetInt32(11), (byte)EmbeddedData.GetInt32(12)),
            3 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(13), (byte)EmbeddedData.GetInt32(14), (byte)EmbeddedData.GetInt32(15)),
            4 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(16), (byte)EmbeddedData.GetInt32(17), (byte)EmbeddedData.GetInt32(18)),
            5 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(19), (byte)EmbeddedData.GetInt32(20), (byte)EmbeddedData.GetInt32(21)),
            6 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(22), (byte)EmbeddedData.GetInt32(23), (byte)EmbeddedData.GetInt32(24)),
            7 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(25), (byte)EmbeddedData.GetInt32(26), (byte)EmbeddedData.GetInt32(27)),
            8 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(28), (byte)EmbeddedData.GetInt32(29), (byte)EmbeddedData.GetInt32(30)),
            9 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(31), (byte)EmbeddedData.GetInt32(8), (byte)EmbeddedData.GetInt32(32)),
            10 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(33), (byte)EmbeddedData.GetInt32(34), (byte)EmbeddedData.GetInt32(35)),
            11 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(33), (byte)EmbeddedData.GetInt32(36), (byte)EmbeddedData.GetInt32(23)),
            12 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(37), (byte)EmbeddedData.GetInt32(38), (byte)EmbeddedData.GetInt32(39)),
            13 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(40), (byte)EmbeddedData.GetInt32(40), (byte)EmbeddedData.GetInt32(40)),
            14 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(41), (byte)EmbeddedData.GetInt32(41), (byte)EmbeddedData.GetInt32(41)),
            15 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(42), (byte)EmbeddedData.GetInt32(42), (byte)EmbeddedData.GetInt32(42)),
            16 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(43), (byte)EmbeddedData.GetInt32(44), (byte)EmbeddedData.GetInt32(45)),
            17 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(32), (byte)EmbeddedData.GetInt32(46), (byte)EmbeddedData.GetInt32(47)),
            18 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(48), (byte)EmbeddedData.GetInt32(49), (byte)EmbeddedData.GetInt32(50)),
            19 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(51), (byte)EmbeddedData.GetInt32(52), (byte)EmbeddedData.GetInt32(1)),
            20 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(53), (byte)EmbeddedData.GetInt32(15), (byte)EmbeddedData.GetInt32(54)),
            21 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(55), (byte)EmbeddedData.GetInt32(56), (byte)EmbeddedData.GetInt32(57)),
            22 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(58), (byte)EmbeddedData.GetInt32(59), (byte)EmbeddedData.GetInt32(60)),
            23 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(61), (byte)EmbeddedData.GetInt32(62), (byte)EmbeddedData.GetInt32(63)),
            24 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(64), (byte)EmbeddedData.GetInt32(65), (byte)EmbeddedData.GetInt32(66)),
            25 => Tools.ColorToRgb((byte)EmbeddedData.GetInt32(67), (byte)EmbeddedData.GetInt32(68), (byte)EmbeddedData.GetInt32(37)),
            _ => throw new TranslatableMessageException("OlonnaRT-18212")
        };
    }

    /// <summary>
    /// Requires a default group to have been set, otherwise it throws; a null or empty category
    /// string returns the default.
    /// </summary>
    public Group GetGroup(string categories)
    {
        if(DefaultGroup == null)
        {
            throw new TranslatableMessageException(T.XxxMissingDefaultCategory);
        }
        if(string.IsNullOrEmpty(categories))
        {
            return DefaultGroup;
        }
        // Only the first comma-separated name counts, trimmed: "Work, Travel" is looked up as
        // "Work".
        string category = categories?.Split(',').First().Trim() ?? string.Empty;
        // Matching is exact and case-sensitive, and the first match in list order wins; category
        // groups are added before any default, so a category named like a calendar is preferred
        // over that calendar's group.
        Group group = this.FirstOrDefault(a => a.DisplayName == category);
        if(group == null)
        {
            // An unknown category name falls back to the default, so the method never returns null
            // once a default exists.
            group = DefaultGroup;
        }
        return group;
    }
}
