/*
 * Parses the default menu data from the control's settings into a GenreMenu tree, then checks the
 * tree's nesting, names and genre ids, and that GetDisplayName picks a selected item's name or,
 * when nothing matches, the root's.
 */
using System.Linq;
using Weltatra.GenreSelectorControl.GenreModels.MenuGenreModels;
using Weltatra.GenreSelectorControl.Properties;
using Xunit;

namespace Tests
{
    public class GenreMenuTests
    {
        /// <summary>
        /// Parsed once for the class and shared by both tests, so the tests only read it.
        /// </summary>
        private static readonly GenreMenu Root = GenreMenu.Parse(Settings.Default.MenuData);

        private static GenreMenu Submenu(GenreMenu menu, string name)
        {
            // Single throws when no submenu or more than one has the name, so a missing or
            // duplicated menu also fails the test.
            return menu.Children.OfType<GenreMenu>().Single(m => m.Name == name);
        }

        [Fact]
        public void DefaultMenuDataGivesNestedTreeWithGenreIds()
        {
            var trance = Submenu(Submenu(Root, "Dance"), "Trance");
            var goa = trance.Children.OfType<GenreMenuItem>().First();

            Assert.Equal("Choose genre", Root.Name);
            Assert.Equal("Goa Trance", goa.Name);
            Assert.Equal(38, goa.GenreId);
            Assert.Equal(5, trance.Children.Count);
            Assert.Equal("Country & Folk", Submenu(Root, "Country & Folk").Name);
        }

        [Fact]
        public void DisplayNameIsSelectedItemsNameOrRootsWhenNoneSelected()
        {
            Assert.Equal("Goa Trance", Root.GetDisplayName(38));
            // -1 matches no item, so the root's own name is expected.
            Assert.Equal("Choose genre", Root.GetDisplayName(-1));
        }
    }
}
