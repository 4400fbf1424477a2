// Stand-ins for the phone's devices: the vibration motor (Microsoft.Devices) and the tilt sensor
// (Microsoft.Devices.Sensors), which this machine lacks. The motor writes one line with the
// duration; the sensor reads half a g of tilt on Y while the Left or Right arrow key is held,
// or the reading a test gives it.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Devices
{
    public class VibrateController
    {
        static readonly VibrateController defaultController = new VibrateController();

        public static VibrateController Default
        {
            get { return defaultController; }
        }

        public void Start(TimeSpan duration)
        {
            Console.WriteLine("Vibration: " + (int)duration.TotalMilliseconds + " ms");
        }
    }
}

namespace Microsoft.Devices.Sensors
{
    public struct AccelerometerState
    {
        public Vector3 Acceleration;
    }

    public static class Accelerometer
    {
        /// <summary>
        /// A test's own reading; while it is set, the arrow keys are not read.
        /// </summary>
        public static Vector3? TestReading;

        public static void Initialize()
        {
        }

        public static AccelerometerState GetState()
        {
            AccelerometerState state = new AccelerometerState();
            if (TestReading.HasValue)
            {
                state.Acceleration = TestReading.Value;
                return state;
            }
            KeyboardState keys = Keyboard.GetState();
            if (keys.IsKeyDown(Keys.Left))
            {
                state.Acceleration.Y += 0.5f;
            }
            if (keys.IsKeyDown(Keys.Right))
            {
                state.Acceleration.Y -= 0.5f;
            }
            return state;
        }
    }
}
