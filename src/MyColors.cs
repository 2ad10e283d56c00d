namespace LANTADEX
{
    public class MyColors
    {

        public static System.Drawing.Color Active = System.Drawing.Color.FromName("#2196F3");
        public static System.Drawing.Color Passive = System.Drawing.Color.FromName("#7EC2F8");
    }
}
