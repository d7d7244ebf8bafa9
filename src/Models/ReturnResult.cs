/*
 * Carries a success flag and a message; the two static properties build a new object on each read,
 * so changing one never affects a later read.
 */
namespace FirmwareUpgrade.Models
{
    public class ReturnResult
    {
        public bool Success = false;
        public string ResultMessage { get; set; }
        public static ReturnResult SuccessReturn => new ReturnResult { Success = true, ResultMessage = "Download firmware successfully" };
        public static ReturnResult FailedReturn => new ReturnResult { Success = false, ResultMessage = "Download firmware fail" };
    }
}
