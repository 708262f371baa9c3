namespace Fenriro.Infrastructure.Common.Entity
{
    /// <summary>
    /// A courseware file: its path and name, and the folder and page count of its exported images.
    /// </summary>
    public class FileEntity
    {
        public string Path { get; set; }
        public string Name { get; set; }
        public string ImagePath { get; set; }
        public int Pages { get; set; }
    }
}
