using Assets.Scripts.Utils;
using Xunit;

public class EloUtilsTests
{
    [Fact]
    public void RatingTiersSetTheKFactorAndTheLargestMatchableGap()
    {
        Assert.Equal(32, EloUtils.GetKFactor(2099));
        Assert.Equal(24, EloUtils.GetKFactor(2100));
        Assert.Equal(16, EloUtils.GetKFactor(2400));
        Assert.False(EloUtils.GetRatingDiffTooHigh(1500, 719));
        Assert.True(EloUtils.GetRatingDiffTooHigh(1500, 720));
        Assert.True(EloUtils.GetRatingDiffTooHigh(2100, 669));
        Assert.True(EloUtils.GetRatingDiffTooHigh(2400, 597));
    }
}
