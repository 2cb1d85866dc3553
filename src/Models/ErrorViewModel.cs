/*
 * A single settable RequestId string for an error page, with no logic.
 */
namespace AccountableAPI.Models
{
    public class ErrorViewModel
    {
        public string RequestId { get; set; }
    }
}
