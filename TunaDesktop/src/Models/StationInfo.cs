namespace TunaDesktop.Models
{
    /// <summary>
    /// A station found by name: one entry of the web service's StationSearch answer.
    /// </summary>
    public class StationInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
