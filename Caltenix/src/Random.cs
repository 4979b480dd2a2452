/*
 * Builds a random code of VcodeNum characters from digits 2 to 9 and capital letters without I, O
 * and V. After the first character the generator is reseeded from the step, the previous index and
 * the clock. Whenever two neighbouring characters would match, the whole code is restarted.
 */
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

            int lastIndex = -1;
            System.Random rand = new System.Random();

            // A VcodeNum of zero or less returns an empty string.
            for (int i = 1; i < VcodeNum + 1; i++)
            {
                if (lastIndex != -1)
                {
                    rand = new System.Random(i * lastIndex * (int)System.DateTime.Now.Ticks);
                }

                int index = rand.Next(VcArray.Length);
                if (lastIndex != -1 && lastIndex == index)
                {
                    // Recursion rebuilds the code from scratch, so no two adjacent characters are
                    // equal.
                    return Next(VcodeNum);
                }

                lastIndex = index;
                VNum += VcArray[index];
            }

            return VNum;
        }

    }
}
