namespace Models.Areas.Shared
{
    public class VMAutoComplete
    {
        /// <summary>Chosen ids, comma separated.</summary>
        public string Values { get; set; }
    }
}
