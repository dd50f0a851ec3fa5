// Replacement for the iFruitAddon2 phone library, which NuGet doesn't serve. The phone has no
// screen here: a contact is dialled by name with CustomiFruit.Dial (the game program's `call`)
// and answered in Update once its DialTimeout has passed in game time, if it is Active.
using System.Collections.Generic;
using System.Drawing;
using GTA;

namespace iFruitAddon2
{
    public enum SoftKeyIcon { Fire, Police, Website }
    public enum ContactIcon { FleecaBank }

    public class Wallpaper
    {
        public static readonly Wallpaper BadgerDefault = new Wallpaper("Phone_Wallpaper_badgerdefault");

        public Wallpaper(string name) { Name = name; }

        public string Name { get; }
    }

    public delegate void ContactAnsweredEvent(iFruitContact contact);

    public class iFruitContact
    {
        public iFruitContact(string name) { Name = name; }

        public event ContactAnsweredEvent Answered;
        public string Name { get; set; }
        public int DialTimeout { get; set; }
        public bool Active { get; set; } = true;
        public ContactIcon Icon { get; set; }

        internal void Answer() { Answered?.Invoke(this); }
    }

    public class CustomiFruit
    {
        private static string dialled;
        private static int dialledAt;

        public Color CenterButtonColor { get; set; }
        public Color LeftButtonColor { get; set; }
        public Color RightButtonColor { get; set; }
        public SoftKeyIcon CenterButtonIcon { get; set; }
        public SoftKeyIcon LeftButtonIcon { get; set; }
        public SoftKeyIcon RightButtonIcon { get; set; }
        public Wallpaper Wallpaper { get; private set; }
        public List<iFruitContact> Contacts { get; } = new List<iFruitContact>();

        /// <summary>The player dials a contact by name.</summary>
        public static void Dial(string name)
        {
            dialled = name;
            dialledAt = Game.GameTime;
        }

        public void SetWallpaper(Wallpaper wallpaper) { Wallpaper = wallpaper; }

        public void Update()
        {
            if (dialled == null) { return; }
            iFruitContact contact = Contacts.Find(c => c.Name == dialled);
            // No such contact, or an inactive one: the call goes unanswered.
            if (contact == null || !contact.Active) { dialled = null; }
            else if (Game.GameTime - dialledAt >= contact.DialTimeout)
            {
                dialled = null;
                contact.Answer();
            }
        }

        /// <summary>Puts the phone away, ending any call.</summary>
        public void Close() { dialled = null; }
    }
}
