/*
 * SailPlay API settings read from SailPlayConfig.json; ApiUrl must end with a slash.
 */
namespace Plugin.SailPlay.App.Models;

public class SailPlayConfig
{
    public string ApiUrl { get; set; }
    public string Token { get; set; }
    public int StoreDepartmentId { get; set; }
}
