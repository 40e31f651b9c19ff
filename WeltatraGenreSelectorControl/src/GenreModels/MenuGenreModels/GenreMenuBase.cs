namespace Weltatra.GenreSelectorControl.GenreModels.MenuGenreModels {
    /// <summary>
    /// Den abstrakta klassen som alla menyelement ärver ifrån
    /// </summary>
    public abstract class GenreMenuBase {
        /// <summary>
        /// Readonly, so the name never changes after construction.
        /// </summary>
        private readonly string name;

        /// <summary>
        /// Konstruktorn, inte tillåtet att använda ny instans på denna klass (enbart ärvning)
        /// </summary>
        /// <param name="name">Menynamn</param>
        protected GenreMenuBase( string name ) {
            // Stored without any check, so Name returns null or empty if a subclass passes that.
            this.name = name;
        }

        /// <summary>
        /// Menynamn
        /// </summary>
        public string Name {
            get {
                return name;
            }
        }
    }
}
