/*
 * Holds the shared name of the door-interlock event.
 */
namespace AuroraIO
{
    public class IODef
    {
        public const string EVENT_DOOR_INTERLOCK = "DoorInterlock";

    }
}
