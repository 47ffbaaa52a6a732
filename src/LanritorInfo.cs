/*
 * Ping always returns the fixed string "Pong", and the class holds no state.
 */
namespace SoldeVel {
    public class LanritorInfo
    {
        public string Ping()
        {
            return "Pong";
        }
    }
}
