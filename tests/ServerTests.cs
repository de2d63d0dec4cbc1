using System.Text.RegularExpressions;
using CitizenFX.Core;
using Xunit;

public class ServerTests
{
    static void StartResource(string folder)
    {
        Host.Load(folder);
        Host.Server("onResourceStart", Host.ResourceName);
        while (Host.Busy)
        {
            Host.Frame();
        }
    }

    [Fact]
    public void StartAsksTheLicenceOnceWithTheSettingsKeyAndPrintsItsRefusal()
    {
        string output = Resource.Output(() => StartResource(Resource.Shipped));

        Assert.Equal(new[] { "GET https://renlenia.com/Licensing/Validate?productId=1832&key=" }, Host.Requests);
        Assert.Contains("^3TelleRen-CarLockPick ^0license validation ^1failed: key '' is not licensed for product 1832^0", output);
    }

    [Fact]
    public void StartInARenamedFolderPrintsSoAndAsksNoLicence()
    {
        string output = Resource.Output(() => StartResource(Resource.Copy("CarLockPick", "")));

        Assert.Contains("license validation ^1failed: Folder was renamed", output);
        Assert.Empty(Host.Requests);
    }

    [Fact]
    public void LicenceIsNotAskedAgainOnASecondValidate()
    {
        string output = Resource.Output(() =>
        {
            StartResource(Resource.Shipped);
            Host.Server("onResourceStart", "another-resource");
            // A start of another resource and 11 s of frames still leave one request and one
            // printed result.
            Host.Run(11000);
        });

        Assert.Single(Host.Requests);
        Assert.Single(Regex.Matches(output, "license validation"));
    }

    [Fact]
    public void LicenceAnswerThatIsNotTheExpectedJsonPrintsDataResponseError()
    {
        Host.Load(Resource.Shipped);

        // Answers token 1 with status 502 and a body that is not JSON, without any request having
        // been made.
        string output = Resource.Output(() => Host.Server("__cfx_internal:httpResponse", 1, 502, "<html>Bad Gateway</html>", null));

        Assert.Contains("^3TelleRen-CarLockPick ^0license validation ^1failed: Data Response Error (probably a malformed key)^0", output);
    }

    [Fact]
    public void PlayerSpawnReachesTheServerWhichSendsNoStartCLPWhileTheLicenceIsRefused()
    {
        Resource.Output(() => StartResource(Resource.Shipped));

        Host.Client("playerSpawned");

        Assert.Contains("CLPPlayerSpawned", Host.Sent);
        Assert.DoesNotContain("StartCLP", Host.Sent);
    }
}
