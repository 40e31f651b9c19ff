using System.Collections.Generic;
using System.Xml.Linq;

namespace Weltatra.GenreSelectorControl.GenreModels.MenuGenreModels {
    /// <summary>
    /// A menu that holds submenus and genre items, built from a &lt;menu name=".."&gt; element
    /// </summary>
    public class GenreMenu : GenreMenuBase {
        private readonly List<GenreMenuBase> children = new List<GenreMenuBase>();

        public GenreMenu( string name ) : base( name ) {
        }

        /// <summary>
        /// Submenus and items, in the order of the XML
        /// </summary>
        public IList<GenreMenuBase> Children {
            get {
                return children;
            }
        }

        /// <summary>
        /// Builds the whole menu tree from the menu XML (the MenuData setting)
        /// </summary>
        public static GenreMenu Parse( string menuData ) {
            return FromElement( XElement.Parse( menuData ) );
        }

        private static GenreMenu FromElement( XElement element ) {
            var menu = new GenreMenu( (string)element.Attribute( "name" ) );
            foreach ( XElement child in element.Elements() ) {
                if ( child.Name == "menu" ) {
                    menu.children.Add( FromElement( child ) );
                } else if ( child.Name == "item" ) {
                    menu.children.Add( new GenreMenuItem( (string)child.Attribute( "name" ), (int)child.Attribute( "value" ) ) );
                }
            }
            return menu;
        }

        /// <summary>
        /// The first item anywhere below this menu with the given genre id, or null
        /// </summary>
        public GenreMenuItem FindItem( int genreId ) {
            foreach ( GenreMenuBase child in children ) {
                var item = child as GenreMenuItem;
                if ( item == null ) {
                    item = ( (GenreMenu)child ).FindItem( genreId );
                }
                if ( item != null && item.GenreId == genreId ) {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// The text shown for a selected genre: the item's name, or this menu's name when no
        /// item has the id (-1 means nothing is selected)
        /// </summary>
        public string GetDisplayName( int genreId ) {
            GenreMenuItem item = FindItem( genreId );
            return item != null ? item.Name : Name;
        }
    }
}
