/*
 * Parses a one-row login answer with MyUser.Instance and checks that its fields come across
 * unchanged, including the pay type markup; UserTypeID 2 maps to enUserType.Operator.
 */
using LANTADEX.Classes;
using Newtonsoft.Json.Linq;
using Xunit;

public class MyUserTests
{
    [Fact]
    public void UserIsReadFromTheFirstRowOfTheLoginAnswer()
    {
        var answer = JArray.Parse("[{\"UserId\":7,\"UserTypeID\":2,\"PIN\":\"1234\",\"UIL\":1,\"EditPrice\":true,\"AllowDiscount\":false,"
            + "\"PayTypes\":\"<option value=0>ნაღდი</option>\",\"ManagerName\":\"Nino\",\"OrgTaxID\":\"000000000\"}]");

        // Only the first row is read, so a single-row array is enough.
        MyUser user = MyUser.Instance(answer);

        Assert.Equal(7, user.UserId);
        Assert.Equal(LANTADEX.enUserType.Operator, (LANTADEX.enUserType)user.UserTypeID);
        Assert.Equal("1234", user.PIN);
        Assert.True(user.EditPrice);
        Assert.False(user.AllowDiscount);
        Assert.Equal("<option value=0>ნაღდი</option>", user.PayTypes);
        Assert.Equal("Nino", user.ManagerName);
    }
}
