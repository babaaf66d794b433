/*
 * Entry point; the program ends when MacManager's Process call returns.
 */
using GarraRex.Business;

namespace GarraRex
{
    static class Program
    {
        static void Main()
        {
            MacManager.GetInstance().Process();
        }
    }
}
