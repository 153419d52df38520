/*
 * Carries an opaque RGB color for a property attribute, with alpha set to 1.
 */
using UnityEngine;

public class ColorAttribute : PropertyAttribute
{
    public Color color;
    public ColorAttribute(float r, float g, float b)
    {
        this.color = new Color(r, g, b);
    }
}
