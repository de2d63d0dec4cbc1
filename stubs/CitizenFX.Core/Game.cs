// Stand-in for the GTA V game world that FiveM's client scripts see: the player's ped (handle 1) and the vehicles
// that the host places in Host.World, with only the state that this resource's client script reads and changes.
namespace CitizenFX.Core
{
    public enum VehicleClass { Compacts, Emergency = 18 }

    public enum VehicleLockStatus { None, Unlocked, Locked, LockedForPlayer }

    public enum AnimationFlags { Loop = 1 }

    /// <summary>
    /// Has only the three components in this stub, unlike CitizenFX's Vector3, which also offers
    /// arithmetic and distance methods.
    /// </summary>
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public class EntityState
    {
        public bool IsVehicle, Frozen, DoorsLocked, NeedsHotwire, Alarm, AlarmSounding;
        public Vector3 Position;
        public float Heading;
        public VehicleClass Class;
        public VehicleLockStatus Lock;
        public uint Weapon;
        public string Animation;
    }

    public class Entity
    {
        public Entity(int handle)
        {
            Handle = handle;
        }

        public int Handle { get; }
        public EntityState State => Host.World[Handle];
        public Vector3 Position { get => State.Position; set => State.Position = value; }
        public float Heading { get => State.Heading; set => State.Heading = value; }
        public bool IsPositionFrozen { get => State.Frozen; set => State.Frozen = value; }
    }

    public class Ped : Entity
    {
        public Ped(int handle) : base(handle) { }

        public Tasks Task => new Tasks(this);
    }

    public class Tasks
    {
        readonly Ped ped;

        public Tasks(Ped ped)
        {
            this.ped = ped;
        }

        public void ClearAll() => ped.State.Animation = null;

        public void PlayAnimation(string animDict, string animName, float blendInSpeed, float blendOutSpeed, int duration, AnimationFlags flags, float playbackRate) => ped.State.Animation = animDict + "/" + animName;
    }

    public class Vehicle : Entity
    {
        public Vehicle(int handle) : base(handle) { }

        public VehicleClass ClassType => State.Class;
        public VehicleLockStatus LockStatus { get => State.Lock; set => State.Lock = value; }
        public bool NeedsToBeHotwired { get => State.NeedsHotwire; set => State.NeedsHotwire = value; }
    }

    public class Player
    {
        public Ped Character => Game.PlayerPed;

        public void TriggerEvent(string eventName, params object[] args) => Host.Trigger(Host.ClientScripts, eventName, null, args);
    }

    public static class Game
    {
        /// <summary>
        /// Always handle 1 in this stub, whereas in FiveM the game assigns the player's ped handle.
        /// </summary>
        public static Ped PlayerPed => new Ped(1);
        public static Player Player => Host.Player;
    }
}
