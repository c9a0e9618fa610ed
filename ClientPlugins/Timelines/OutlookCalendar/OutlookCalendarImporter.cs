/*
 * Reads appointments from Outlook over COM and turns them into timeline activities with groups,
 * and lists the calendar folders a user can pick from. GetEvents attaches to a running Outlook or
 * starts one, builds groups from the master category list, then walks each requested calendar's
 * items in the requested range, choosing a group for each item and clipping its times.
 * GetAllCalendarFolders walks the folder tree through RecurseFolders, collecting folders whose
 * default item type is appointments together with their backslash-joined path. Member names taken
 * from the resource table are called late-bound through Invoke, and COM objects are released
 * explicitly once they are no longer used.
 */
using System.Runtime.InteropServices;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.OutlookCalendar;

public static class OutlookCalendarImporter
{
    /// <summary>
    /// Collects appointments overlapping [from, to] from each given calendar and clips them to that
    /// range. All-day items are counted only if they start on or before the shifted start day and
    /// end after its start, and then they span the whole range.
    /// </summary>
    public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
    {
        // Outlook's folder constant for the default calendar, used when a requested calendar has
        // no id.
        const int olFolderCalendar = 9;

        dynamic outlook = null;
        try
        {
            try
            {
                try
                {
                    // Attaching to a running instance is tried first, so an open Outlook is
                    // reused.
                    outlook = Tools.GetActiveObject("Outlook.Application");
                }
                catch(FileNotFoundException ex)
                {
                    // Only a FileNotFoundException whose message mentions an import of SourceType
                    // is logged and retried, once; any other one propagates.
                    if(!ex.Message.Contains("Import of SourceType"))
                    {
                        throw;
                    }

                    Log.Error(ex);

                    outlook = Tools.GetActiveObject("Outlook.Application");
                }
            }
            catch(COMException ex)
            {
                Log.Error(ex);

                // Reached when either attach attempt throws a COMException, including the retry
                // above, because that retry runs inside this outer try; a new Outlook instance is
                // then created from its ProgID.
                outlook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
            }

            dynamic session = Invoke(outlook, ResourceStrings.GetString(8752), BindingFlags.GetProperty);
            List<Activity> result = new List<Activity>();
            OutlookGroups groups = new OutlookGroups();
            dynamic oNamespace = outlook.GetNamespace("MAPI");
            try
            {
                // Master categories become groups before any calendar is read, so GetGroup can
                // match an item's first category name to one of them. Only COMException is
                // swallowed, leaving no category groups; any other exception, such as the one
                // MapOutlookColorToColor throws for an unknown colour index, leaves GetEvents.
                dynamic categories = oNamespace.Categories;
                foreach(dynamic masterCategory in categories)
                {
                    Group group = getNewGroup();
                    group.DisplayName = masterCategory.Name;
                    group.SetSourceID(group.DisplayName);
                    group.Color = OutlookGroups.MapOutlookColorToColor((int)masterCategory.Color);
                    group.DisplayKey = group.DisplayName;

                    groups.Add(group);
                }
                Marshal.ReleaseComObject(categories);
            }
            catch(COMException)
            {
            }

            // One filter string serves every calendar: it keeps appointments starting on or before
            // to and ending on or after from, with both bounds formatted by a pattern from the
            // resource table. The bounds are inclusive, so the check inside the loop tightens
            // them.
            string restriction = $"[MessageClass]='IPM.Appointment' AND ([Start] <= '{to.ToString(ResourceStrings.GetString(8820))}' AND [End] >= '{from.ToString(ResourceStrings.GetString(8820))}')";
            foreach(OutlookCalendar outlookCalendar in outlookCalendars)
            {
                // A null CalendarId means the profile's default calendar; otherwise the folder is
                // looked up by its entry id through the session.
                dynamic calendarFolder = outlookCalendar.CalendarId is null ? oNamespace.GetDefaultFolder(olFolderCalendar) : session.GetFolderFromID(outlookCalendar.CalendarId);
                dynamic calendarItemCollection = calendarFolder.Items;
                Group calendarGroup = getNewGroup();
                calendarGroup.Color = outlookCalendar.Color;
                calendarGroup.DisplayName = outlookCalendar.Name;
                calendarGroup.SetSourceID(calendarGroup.DisplayName);
                calendarGroup.DisplayKey = outlookCalendar.CalendarId;
                // The calendar's own group replaces the previous calendar's group as default, so
                // items with no matching category land in the group of the calendar being read.
                groups.SetDefaultGroup(calendarGroup);
                // Sorting by [Start] must come before IncludeRecurrences is set, otherwise Outlook
                // does not expand recurring appointments into their separate occurrences.
                calendarItemCollection.Sort("[Start]", false);
                calendarItemCollection.IncludeRecurrences = true;
                dynamic restrictedItems = Invoke(calendarItemCollection, ResourceStrings.GetString(9131), BindingFlags.InvokeMethod, restriction);
                // Subject groups are rebuilt for each calendar, so the same subject in two
                // calendars yields two separate Group objects.
                Dictionary<string, Group> extraGroups = new Dictionary<string, Group>();
                dynamic item = Invoke(restrictedItems, ResourceStrings.GetString(9104), BindingFlags.InvokeMethod);
                // Items are fetched one at a time until the enumeration call returns null.
                while(item != null)
                {
                    DateTime eventStart = item.Start;
                    DateTime eventEnd = item.End;
                    bool allDayEvent = item.AllDayEvent;
                    // Timed items must overlap the open range and have positive length. All-day
                    // items are tested against from minus dayStartShift: with from at 06:00 and a
                    // 6-hour shift the test point is midnight, so an all-day item from that
                    // midnight to the next passes, since its start date is not after midnight and
                    // its end is later.
                    if((!allDayEvent && eventStart < to && eventEnd > from && eventStart < eventEnd) ||
                       (allDayEvent && eventStart.Date <= from.Subtract(dayStartShift) && eventEnd > from.Subtract(dayStartShift)))
                    {
                        string eventSubject = item.Subject;
                        string location = item.Location;
                        string eventDetail = (string)Invoke(item, ResourceStrings.GetString(9185), BindingFlags.GetProperty);
                        string entryId = item.EntryID;
                        string body = item.Body;
                        // The cast requires getNewActivity to produce a SingleGroupActivity; any
                        // other type throws InvalidCastException.
                        SingleGroupActivity activity = (SingleGroupActivity)getNewActivity();

                        activity.SetSourceID(entryId);
                        activity.DisplayName = eventSubject + (string.IsNullOrEmpty(eventDetail) ? "" : $" ({eventDetail})");
                        string categoryNames = item.Categories;
                        if(useCategories)
                        {
                            activity.Group = groups.GetGroup(categoryNames);
                        }
                        else
                        {
                            // The first item with a given subject creates its group, with a colour
                            // computed from the subject; later items with that subject reuse it
                            // through the same hash-string key.
                            if(!extraGroups.ContainsKey(eventSubject.GetHashString()))
                            {
                                Group extraGroup = getNewGroup();
                                extraGroup.DisplayName = eventSubject;
                                extraGroup.SetSourceID(extraGroup.DisplayName);
                                extraGroup.Color = Tools.GetColorFromString(eventSubject);
                                extraGroup.DisplayKey = eventSubject;

                                extraGroups.Add(eventSubject.GetHashString(), extraGroup);
                            }
                            activity.Group = extraGroups[eventSubject.GetHashString()];
                        }
                        // Both empty gives an empty string, only a body gives the body, only a
                        // location gives "Location: x", and both give the location line, a
                        // newline, then the body.
                        activity.Notes = string.IsNullOrEmpty(location) && string.IsNullOrEmpty(body) ? "" : (string.IsNullOrEmpty(location) ? body : (string.IsNullOrEmpty(body) ? $"Location: {location}" : $"Location: {location}{Environment.NewLine}{body}"));

                        // An all-day item covers the whole requested range and is marked inactive
                        // instead of being clipped.
                        if(allDayEvent)
                        {
                            activity.StartTime = from;
                            activity.EndTime = to;
                            activity.IsActive = false;
                        }
                        else
                        {
                            // Timed items are clipped to the range: 05:30–07:00 with from at 06:00
                            // becomes 06:00–07:00, and an end after to is cut back to to.
                            activity.StartTime = eventStart < from ? from : eventStart;
                            activity.EndTime = to < eventEnd ? to : eventEnd;
                        }
                        result.Add(activity);
                    }

                    // Each item is released before the next is fetched, so only one item's COM
                    // reference is held at a time.
                    Marshal.ReleaseComObject(item);
                    item = Invoke(restrictedItems, ResourceStrings.GetString(9160), BindingFlags.InvokeMethod);
                }
                Marshal.ReleaseComObject(restrictedItems);
                Marshal.ReleaseComObject(calendarItemCollection);
                Marshal.ReleaseComObject(calendarFolder);
            }

            Marshal.ReleaseComObject(oNamespace);
            Marshal.ReleaseComObject(session);
            return result.ToArray();
        }
        finally
        {
            // outlook is still null when creating the instance failed, so the release is guarded;
            // this finally runs on success and on exceptions alike.
            if(outlook != null)
            {
                Marshal.ReleaseComObject(outlook);
            }
        }
    }

    /// <summary>
    /// Always starts Outlook through its ProgID without trying to attach first, reads the namespace
    /// late-bound, and hands the top-level folder collection to RecurseFolders at depth 0 with an
    /// empty path.
    /// </summary>
    public static List<OutlookCalendarFolder> GetAllCalendarFolders()
    {
        dynamic outlook = null;
        try
        {
            outlook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
            dynamic ns = Invoke(outlook, ResourceStrings.GetString(9774), BindingFlags.GetProperty);
            dynamic collectionRoot = ns.Folders;

            var result = new List<OutlookCalendarFolder>();
            RecurseFolders(result, "", collectionRoot, 0);
            Marshal.ReleaseComObject(ns);
            Marshal.ReleaseComObject(collectionRoot);

            return result;
        }
        finally
        {
            if(outlook != null)
            {
                Marshal.ReleaseComObject(outlook);
            }
        }
    }

    /// <summary>
    /// Visits every folder in one collection, records calendar folders and descends into
    /// subfolders. Calendar folders are always descended, but other folders only at depth 0 and 1:
    /// Mailbox\Inbox\Sub\Cal is found only if Sub is itself a calendar, while Mailbox\Inbox\Cal is
    /// always found.
    /// </summary>
    static void RecurseFolders(List<OutlookCalendarFolder> outlookCalendars, string allNames, dynamic folder, int depth)
    {
        const int olAppointmentItem = 1;

        dynamic f = Invoke(folder, ResourceStrings.GetString(9750), BindingFlags.InvokeMethod);
        while(f != null)
        {
            try
            {
                int defaultItemType = f.DefaultItemType;
                string storeId = f.StoreID;
                string folderName = f.Name;
                // The parent path is joined with a backslash, so "Mailbox" and "Calendar" give
                // "Mailbox\Calendar"; top-level folders use their bare name.
                string path = string.IsNullOrEmpty(allNames) ? folderName : allNames + "\\" + folderName;
                if(defaultItemType == olAppointmentItem)
                {
                    outlookCalendars.Add(new OutlookCalendarFolder()
                    {
                        Name = path,
                        Id = f.EntryID,
                        StoreId = storeId,
                    });
                }
                dynamic subFolder = f.Folders;
                if(defaultItemType == olAppointmentItem || depth <= 1)
                {
                    RecurseFolders(outlookCalendars, path, subFolder, depth + 1);
                }
                Marshal.ReleaseComObject(subFolder);
            }
            catch(Exception ex)
            {
                // A folder that fails to read is logged and skipped; the finally still releases it
                // and moves on to its sibling.
                Log.Error(ex);
            }
            finally
            {
                Marshal.ReleaseComObject(f);
                // GetNext on the collection advances to the next sibling and yields null after the
                // last one, ending the loop.
                f = folder.GetNext();
            }
        }
    }

    /// <summary>
    /// Late-bound call through reflection on the object's runtime type, used where the member name
    /// comes from the resource table.
    /// </summary>
    static object Invoke(object instance, string name, BindingFlags flags, params object[] arguments) => instance.GetType().InvokeMember(name, flags, null, instance, arguments);
}
