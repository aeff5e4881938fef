// Stand-in for Android.Text.InputTypes (values as in Android's InputType constants).
using System;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 0x1,
        ClassNumber = 0x2,
        NumberFlagSigned = 0x1000,
        NumberFlagDecimal = 0x2000
    }
}
