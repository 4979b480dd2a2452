using System;
namespace Caltenix
{
    /// <summary>
    /// 随机数操作
    /// </summary>
    public class Random
    {
        public static string Next(int VcodeNum)
        {
            string Vchar = "2,3,4,5,6,7,8,9,A,B,C,D,E,F,G,H,J,K,L,M,N,P,Q,R,S,T,U,W,X,Y,Z";

            string[] VcArray = Vchar.Split(',');
            string VNum = "";

            int temp = -1;
            System.Random rand = new System.Random();

            for (int i = 1; i < VcodeNum + 1; i++)
            {
                if (temp != -1)
                {
                    rand = new System.Random(i * temp * (int)System.DateTime.Now.Ticks);
                }

                int t = rand.Next(VcArray.Length);
                if (temp != -1 && temp == t)
                {
                    return Next(VcodeNum);
                }

                temp = t;
                VNum += VcArray[t];
            }

            return VNum;
        }

    }
}
