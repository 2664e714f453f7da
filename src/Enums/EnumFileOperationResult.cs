/*
 * The outcome of a file operation such as an upload.
 */
namespace TALVEVO.MediaStorage.Enums
{
    public enum EnumFileOperationResult
    {
        Successfully,
        Failed
    }
}
