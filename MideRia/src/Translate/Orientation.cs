namespace MideRia.Translate
{
    public enum Orientation
    {
        /// <summary>
        /// Being zero, Default is what an unset Orientation holds.
        /// </summary>
        Default = 0,  // decide by source or target text
        Horizontal,   // decide by length
        Vertical      // decide by most of height
    }
}
