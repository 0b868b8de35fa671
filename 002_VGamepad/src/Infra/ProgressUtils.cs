namespace VGamepad.Infra;

/// <summary>
/// Scales sizes given for a 1080 x 1920 reference screen to the device set by setDevice.
/// </summary>
public class ProgressUtils
{
    const float referenceWidth = 1080;
    const float referenceHeight = 1920;
    float deviceWidth;
    float deviceHeight;

    public void setDevice(int height, int width)
    {
        deviceHeight = height;
        deviceWidth = width;
    }

    public float getFactoredHeight(int value)
    {
        return value * deviceHeight / referenceHeight;
    }

    public float getFactoredWidth(int value)
    {
        return value * deviceWidth / referenceWidth;
    }
}
