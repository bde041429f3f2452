/*
 * Checks that each of BraraVio's eight skin info arrays holds exactly a name and that name
 * lower-cased with a trailing dot, and that the first name is EssentialsMainSkin.
 */
using DevExpress.UserSkins;
using Xunit;

public class SkinInfoTests
{
    [Fact]
    public void EverySkinInfoIsAPairOfNameAndLowerCasePrefix()
    {
        BraraVio skins = new BraraVio();
        string[][] infos = { skins.SkinInfo1, skins.SkinInfo2, skins.SkinInfo3, skins.SkinInfo4,
                             skins.SkinInfo5, skins.SkinInfo6, skins.SkinInfo7, skins.SkinInfo8 };
        foreach (string[] info in infos)
        {
            Assert.Equal(2, info.Length);
            Assert.Equal(info[0].ToLowerInvariant() + ".", info[1]);
        }
        Assert.Equal("EssentialsMainSkin", infos[0][0]);
    }
}
