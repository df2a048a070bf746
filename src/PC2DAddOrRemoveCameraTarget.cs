/*
 * What a camera-target timeline clip does with its target: add it to the camera's targets or
 * remove it.
 */
public enum PC2DAddOrRemoveCameraTarget
{
    Add,
    Remove
}
