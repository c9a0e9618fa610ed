/*
 * Holds one calendar event as a tree of plain settable properties, with nested classes for
 * structured parts such as response status, body, start, end, organizer and location. Property
 * names are lowerCamelCase and match the event's JSON field names, so a deserializer that maps by
 * name can fill the object directly. No member has logic, and parts with no fixed shape are typed
 * dynamic.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public class Office365CalendarItem
	{
		public class ResponseStatus
		{
			public String response { get; set; }
			public DateTime time { get; set; }
		}

		public class Body
		{
			public String contentType { get; set; }
			public String content { get; set; }
		}

		/// <summary>
		/// Start and End are separate classes with identical members; each keeps the wall-clock
		/// dateTime next to the timeZone name it is expressed in, so the DateTime alone does not
		/// fix an instant.
		/// </summary>
		public class Start
		{
			public DateTime dateTime { get; set; }
			public String timeZone { get; set; }
		}

		public class End
		{
			public DateTime dateTime { get; set; }
			public String timeZone { get; set; }
		}

		/// <summary>
		/// Has no properties, so an Address object carries no data.
		/// </summary>
		public class Address
		{
		}

		public class EmailAddress
		{
			public String name { get; set; }
			public String address { get; set; }
		}

		public class Organizer
		{
			public EmailAddress emailAddress { get; set; }
		}

		public class Coordinates
		{
			public Double latitude { get; set; }
			public Double longitude { get; set; }
		}

		public class Location
		{
			public String displayName { get; set; }
			public String locationUri { get; set; }
			public String locationType { get; set; }
			public String uniqueId { get; set; }
			public String uniqueIdType { get; set; }
			public Address address { get; set; }
			public Coordinates coordinates { get; set; }
		}

		public String id { get; set; }
		public DateTime createdDateTime { get; set; }
		public DateTime lastModifiedDateTime { get; set; }
		public String changeKey { get; set; }
		/// <summary>
		/// Elements are dynamic, so member access on them is resolved at run time and an absent
		/// member fails only then.
		/// </summary>
		public List<dynamic> categories { get; set; }
		public string originalStartTimeZone { get; set; }
		public string originalEndTimeZone { get; set; }
		public string iCalUId { get; set; }
		public int reminderMinutesBeforeStart { get; set; }
		public bool isReminderOn { get; set; }
		public bool hasAttachments { get; set; }
		public String subject { get; set; }
		public String bodyPreview { get; set; }
		public String importance { get; set; }
		public String sensitivity { get; set; }
		public bool isAllDay { get; set; }
		public bool isCancelled { get; set; }
		public bool isOrganizer { get; set; }
		public bool responseRequested { get; set; }
		/// <summary>
		/// Typed dynamic so it can hold null or a value of any shape without a fixed declared type.
		/// </summary>
		public dynamic seriesMasterId { get; set; }
		public String showAs { get; set; }
		public String type { get; set; }
		public String webLink { get; set; }
		public dynamic onlineMeetingUrl { get; set; }
		public dynamic recurrence { get; set; }
		public ResponseStatus responseStatus { get; set; }
		public Body body { get; set; }
		public Start start { get; set; }
		public End end { get; set; }
		public Location location { get; set; }
		public List<Location> locations { get; set; }
		public List<dynamic> attendees { get; set; }
		public Organizer organizer { get; set; }
	}
}
