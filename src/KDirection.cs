/// <summary>
/// Four directions, each given a fixed integer value from 0 to 3.
/// </summary>
public enum KDirection
{
   Up = 0,
   Down = 1,
   Left = 2,
   Right = 3,
}
