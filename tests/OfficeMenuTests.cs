using System.Collections.Generic;
using NUnit.Framework;

namespace Picolino.Tests
{
    /// <summary>
    /// The menu's entry list, which tells the menu (WPF, not run here) what to add and remove.
    /// </summary>
    [TestFixture]
    public class OfficeMenuTests
    {
        [Test]
        public void ReplacingAnEntryRemovesTheOldOneAndAddsTheNewOneAtItsIndex()
        {
            var list = new OfficeMenu.ItemList<string> { "overview", "settings" };
            var events = new List<string>();
            list.Added += (sender, item) => events.Add("added " + item + " at " + sender.IndexOf(item));
            list.Removed += (sender, item) => events.Add("removed " + item);

            list[1] = "website";
            list.Insert(0, "new album");

            CollectionAssert.AreEqual(new[] { "removed settings", "added website at 1", "added new album at 0" }, events);
        }
    }
}
