/*
 * Lets only one instance run per session by means of a named mutex, starting the WPF App only when
 * this process created it; the using block keeps the mutex alive until Run returns.
 */
namespace TelriRio
{
    internal static class Program
    {
        [STAThread]
        private static void Main() {

            string mutexName = "TelriRio";
            bool createdNew;

            using (var mutex = new Mutex(false, mutexName, out createdNew)) {
                if (createdNew) {
                    App app = new App();
                    app.InitializeComponent();
                    app.Run();
                } else {
                    Console.WriteLine("Program is already started!");
                }
            }
        }
    }
}
