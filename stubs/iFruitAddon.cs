// Stand-in for the iFruitAddon phone-contact library: the phone's contacts kept in memory. The host
// dials one by name, and the Update that comes once that contact's DialTimeout has passed answers it.
using System;
using System.Collections.Generic;

namespace iFruitAddon
{
	public enum ContactIcon { LegendaryMotorsport }

	public delegate void ContactAnsweredEvent(iFruitContact contact);

	public class iFruitContact
	{
		public iFruitContact(string name, int index)
		{
			Name = name;
		}

		public string Name { get; }
		public ContactIcon Icon { get; set; }
		public int DialTimeout { get; set; }
		public event ContactAnsweredEvent Answered;

		internal void Answer() => Answered?.Invoke(this);
	}

	public class CustomiFruit
	{
		private static string dialled;
		private static DateTime dialledAt;

		public List<iFruitContact> Contacts { get; } = new List<iFruitContact>();

		/// <summary>Host: the player calls that contact.</summary>
		public static void Dial(string name)
		{
			dialled = name;
			dialledAt = DateTime.UtcNow;
		}

		public void Update()
		{
			iFruitContact contact = Contacts.Find(c => c.Name == dialled);
			if (contact != null && DateTime.UtcNow - dialledAt >= TimeSpan.FromMilliseconds(contact.DialTimeout))
			{
				dialled = null;
				contact.Answer();
			}
		}
	}
}
