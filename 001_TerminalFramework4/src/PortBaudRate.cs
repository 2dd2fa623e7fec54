/// <summary>
/// Lists sixteen serial baud rates. Each member's value equals its rate in bits per second, so
/// casting a member to int gives the rate.
/// </summary>
public enum PortBaudRate
{
    Baud1200 = 1200,
    Baud2400 = 2400,
    Baud4800 = 4800,
    Baud9600 = 9600,
    Baud14400 = 14400,
    Baud19200 = 19200,
    Baud28800 = 28800,
    Baud38400 = 38400,
    Baud56000 = 56000,
    Baud57600 = 57600,
    Baud76800 = 76800,
    Baud115200 = 115200,
    Baud128000 = 128000,
    Baud230400 = 230400,
    Baud250000 = 250000,
    Baud256000 = 256000,
}
