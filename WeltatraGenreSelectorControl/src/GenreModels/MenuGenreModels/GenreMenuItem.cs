namespace Weltatra.GenreSelectorControl.GenreModels.MenuGenreModels {
    /// <summary>
    /// A selectable genre, built from an &lt;item name=".." value=".."&gt; element
    /// </summary>
    public class GenreMenuItem : GenreMenuBase {
        private readonly int genreId;

        public GenreMenuItem( string name, int genreId ) : base( name ) {
            this.genreId = genreId;
        }

        /// <summary>
        /// Genre id (the value attribute)
        /// </summary>
        public int GenreId {
            get {
                return genreId;
            }
        }
    }
}
