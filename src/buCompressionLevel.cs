namespace BogUp
{
    /// <summary>
    /// Compression of a task's backups; stored in the task file as its number.
    /// </summary>
    enum buCompressionLevel
    {
        Smallest
    }
}
