/// <summary>
/// The customization items, by kind: bodies, wheels and wings.
/// </summary>
public static class Cust
{
    public enum BodyKart { gpBMW3, gpMerc1, gpSubaru }

    public enum WheelKart { gpAudio1, gpFord1, gpVolkswagen1 }

    public enum WingKart { gpAlfaRomeo3, gpJaguarF }
}
