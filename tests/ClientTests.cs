using System.Linq;
using CitizenFX.Core;
using Xunit;

// The server sends StartCLP only for a licensed resource; these tests start behind that check, sending it themselves.
public class ClientTests
{
    const string Prompt = "[~g~E~w~] Pick Lock";
    /// <summary>
    /// Controls match by number alone; the stub's IsControlJustPressed and IsControlJustReleased
    /// ignore the input group.
    /// </summary>
    const int E = 38, X = 73;

    // A car at the origin facing north, its driver's door handle at (-1, 0.5), and the player at (x, 0.5) facing it.
    static Vehicle Setup(float x, VehicleLockStatus lockStatus = VehicleLockStatus.Locked, bool doorsLocked = false, VehicleClass type = VehicleClass.Compacts, bool exempt = false)
    {
        Host.Load(Resource.Copy("TelleRen-CarLockPick", $"[settings]\nExemptEmergencyVehicles = {exempt}\n"));
        Host.World[2] = new EntityState { IsVehicle = true, Lock = lockStatus, DoorsLocked = doorsLocked, Class = type };
        Game.PlayerPed.Position = new Vector3(x, 0.5f, 0f);
        // Headings turn anticlockwise from north, so 270° faces +X and 90° faces −X: either way
        // the player faces the car.
        Game.PlayerPed.Heading = x < 0 ? 270f : 90f;
        Host.Client("StartCLP");
        Host.Frame();
        return new Vehicle(2);
    }

    static int Prompts() => Host.Drawn.Count(d => d.Text == Prompt);

    [Fact]
    public void StartCLPStartsOneLockWatcher()
    {
        Setup(-2f);
        Assert.Equal(1, Prompts());

        Host.Client("StartCLP");
        Host.Frame();

        Assert.Equal(1, Prompts());
    }

    /// <summary>
    /// A front handle is 1 m away at x = ±2 and 1.6 m away at −2.6; by these rows, a car counts as
    /// locked when LockStatus is Locked or DoorsLocked is set.
    /// </summary>
    [Theory]
    [InlineData(-2f, VehicleLockStatus.Locked, false, VehicleClass.Compacts, false, 1)]
    [InlineData(2f, VehicleLockStatus.Locked, false, VehicleClass.Compacts, false, 1)]
    [InlineData(-2f, VehicleLockStatus.Unlocked, true, VehicleClass.Compacts, false, 1)]
    [InlineData(-2f, VehicleLockStatus.Unlocked, false, VehicleClass.Compacts, false, 0)]
    [InlineData(-2.6f, VehicleLockStatus.Locked, false, VehicleClass.Compacts, false, 0)]
    [InlineData(-2f, VehicleLockStatus.Locked, false, VehicleClass.Emergency, true, 0)]
    [InlineData(-2f, VehicleLockStatus.Locked, false, VehicleClass.Emergency, false, 1)]
    public void PromptShowsBesideAFrontDoorOfALockedCar(float x, VehicleLockStatus lockStatus, bool doorsLocked, VehicleClass type, bool exempt, int prompts)
    {
        Setup(x, lockStatus, doorsLocked, type, exempt);

        Assert.Equal(prompts, Prompts());
    }

    [Fact]
    public void PressingEPicksTheLockIn7To18Seconds()
    {
        Vehicle car = Setup(-2f);
        Ped player = Game.PlayerPed;
        Host.Released.Add(E);
        Host.Frame();
        int picking = Host.Time;

        Host.Run(3100);
        Assert.Equal((-1f, 0.5f), (player.Position.X, player.Position.Y));
        // From the handle at (−1, 0.5) to the car at the origin, atan2(−1, −0.5) is −116.57°, and
        // adding 360 gives 243.43°.
        Assert.InRange(player.Heading, 243f, 244f);
        Assert.True(player.IsPositionFrozen);
        Assert.Equal("mp_common_heist/pick_door", player.State.Animation);

        while (car.LockStatus != VehicleLockStatus.Unlocked && Host.Time < picking + 30000)
        {
            Host.Frame();
        }
        // The range is 10000 to 21100 ms: 3000 ms ahead of the 7 to 18 s in the test name, plus
        // 100 ms slack; the loop above gives up at 30000 ms.
        Assert.InRange(Host.Time - picking, 3000 + 7000, 3000 + 18000 + 100);
        Assert.False(car.State.DoorsLocked);
        Assert.True(car.NeedsToBeHotwired);
        Assert.False(player.IsPositionFrozen);
        Assert.Null(player.State.Animation);

        Host.Run(200);
        Assert.Contains(("Unlocked", (0, 255, 0, 255)), Host.Drawn);
        Host.Run(2000);
        Assert.Empty(Host.Drawn);
    }

    [Fact]
    public void PressingXDuringThePickBails()
    {
        Vehicle car = Setup(-2f);
        Host.Released.Add(E);
        Host.Frame();
        // At 4000 ms the pick is still running, since the test above allows no unlock before 10000
        // ms.
        Host.Run(4000);

        Host.Pressed.Add(X);
        Host.Frame();
        Host.Run(200);

        Assert.Equal(VehicleLockStatus.Locked, car.LockStatus);
        Assert.False(Game.PlayerPed.IsPositionFrozen);
        Assert.Contains(("You bailed on the pick.", (255, 0, 0, 255)), Host.Drawn);
    }
}
