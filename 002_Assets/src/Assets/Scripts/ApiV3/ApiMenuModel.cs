/*
 * Scene menu: a type string and the ids of its item media.
 */
namespace PanoramaVideoDemo.Model.ApiV3
{
    public class ApiMenuModel
    {
        public string type { get; set; }
        public int[] items { get; set; }
    }
}
