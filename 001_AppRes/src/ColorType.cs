/*
 * Declares the theme and color-slot enums; Default, being zero, is an uninitialized theme's value.
 */
namespace AppRes
{
    public enum Thema
    {
        Default,
        Blue
    };
    public enum ColorObject { b_Page, b_Button, t_Button, b_ColumnGeometry, b_SelectPanel, t_LightLabel, t_DarkLabel, t_Message, b_TopPage }
}
