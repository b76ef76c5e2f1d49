/*
 * Declares an empty public class with no members or behaviour.
 */
namespace CommUtility.Utils.FileUtils
{
    public class DirectoryUtil
    {
    }
}
