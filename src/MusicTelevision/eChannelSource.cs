/*
 * Kinds of channel source; ecsUnknown is zero and so the default.
 */
namespace MusicTelevision
{
  public enum eChannelSource
  {
    ecsUnknown,
    ecsWmv,
    ecsFlash
  }
}
