/*
 * Plays levels by text command and checks the screen text that comes back. It covers star results,
 * which touches move the player, the reverse-turn and button-control settings, and both map
 * rotation settings. Each test starts from Level or Boot, then feeds command strings to Do, which
 * returns only the final screen.
 */
using Xunit;

// 仕事が頼る分かれ道
public class RuleTests : Play
{
    [Fact]
    public void StarsComeFromTheTimeAndTheLastLevelThanks()
    {
        Level(1);
        // Only the screen after the closing wait 3 is returned, so Star1 and the next button must
        // still be showing at that point.
        string s = Do("tap;wait 21;" + TUTORIAL + ";wait 3");
        Assert.Contains("Star1\n[ButtonNext]", s);
        // After quit, the level list is expected to mark level 1 with a single asterisk, matching
        // the Star1 result.
        Assert.Contains("level 1 *\n", Do("quit"));

        // Entries such as swipe right*2 repeat the whole text before the asterisk, so this runs as
        // one long move list that ends in a wait.
        s = Do("level 10;tap;swipe right;tap*2;swipe left;tap;swipe right;tap*2;swipe left;tap;swipe right;tap*2;swipe right;tap;swipe left;tap*2;swipe left;tap;swipe right;tap*2;swipe right*2;tap*2;swipe left;tap*2;swipe left;tap*4;swipe left;tap*2;swipe left;tap*2;swipe right*2;tap*2;swipe right;tap*2;swipe right;tap*4;swipe right;tap;swipe left;tap*2;swipe right;tap;swipe left;tap;swipe right;tap*3;swipe left;tap;swipe right;tap*2;swipe right*2;tap*2;swipe left;tap;swipe right;tap*3;swipe right;tap;swipe left;tap*2;swipe left;tap*2;swipe left;tap;swipe right*2;tap;swipe right;tap*2;swipe right;tap*2;swipe right;tap;swipe left;tap*3;swipe right;tap;swipe left;tap;swipe right;tap*2;swipe right;tap;swipe left;tap*2;swipe left;tap;swipe right;tap*3;swipe right;tap;swipe left;tap*2;swipe left;tap*2;wait 3");
        Assert.Contains("Star3\n[ButtonRetry]\n[ButtonBack]\n[ButtonThanks]\n", s);
        Assert.Contains("log: open: http://apps.example/", Do("thanks"));
    }

    [Fact]
    public void TapOutsideTheTouchAreaDoesNotMove()
    {
        Level(1);
        Do("tap");
        // Only the last screen is checked, so after taps at y 1000 and y 100 the player must still
        // be at (1,1), while a tap at y 600 moves to (1,2).
        Assert.Contains("you: cell (1,1)", Do("tap 320 1000;tap 320 100"));
        Assert.Contains("you: cell (1,2)", Do("tap 320 600"));
    }

    [Fact]
    public void ReverseSettingSwapsTheTurns()
    {
        Boot("CtrlReverse", "1");
        Do("start;level 1;tap");
        Assert.Contains("facing W", Do("swipe right"));
        Assert.Contains("facing N", Do("swipe left"));
    }

    [Fact]
    public void ButtonModeMovesWithTheControlButtonsOnly()
    {
        Boot("CtrlFingBtn", "1");
        Assert.Contains("[ButtonForward]\n[ButtonBack]\n[ButtonLeft]\n[ButtonRight]\n", Do("start;level 1;tap"));
        Assert.Contains("you: cell (1,1) facing N", Do("tap;swipe right"));
        Assert.Contains("you: cell (1,3) facing N", Do("fwd;fwd"));
        Assert.Contains("you: cell (1,2) facing E", Do("back;right"));
        Assert.Contains("you: cell (1,2) facing N", Do("left"));
        // fwd 1 holds no asterisk, so it reaches the host as one command with its argument.
        Assert.Contains("you: cell (6,3) facing E", Do("fwd;right;fwd 1"));
    }

    [Theory]
    [InlineData("0", "|    #@.    |", "|    #@.. |")]
    [InlineData("1", "|    #@..   |", "|#@.      |")]
    public void MapRotationSettingsTurnTheMaps(string setting, string minimap, string map)
    {
        Boot("MapRotation", setting, "MapPopupRotate", setting);
        Assert.Contains(minimap, Do("start;level 1;tap;tap*2"));
        Assert.Contains(map, Do("map"));
    }
}
