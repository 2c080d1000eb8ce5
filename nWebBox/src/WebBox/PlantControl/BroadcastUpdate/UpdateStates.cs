/*
 * Nine update states with fixed values 0 to 8, so each keeps its number even if members are
 * reordered.
 */
namespace WebBox.PlantControl.BroadcastUpdate
{
  /// <summary>
  /// Update state constants.
  /// </summary>
  public enum UpdateStates
  {
    IDLE          = 0,
    WAITING       = 1,
    RUNNING       = 2,
    FREEZED       = 3,
    CANCELED      = 4,
    FINISHED      = 5,
    NO_BIN_FILE   = 6,
    ERROR         = 7,
    TIMEOUT       = 8
  }
}
