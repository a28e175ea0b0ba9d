/*
 * Checks that MovableCamera.onCameraMove turns a registered billboard so its local -Z axis points
 * at the camera, and that after removeBillboard a further move leaves that billboard's rotation
 * alone.
 */
using UnityEngine;
using Xunit;

// The adventure map's camera turns the billboards it knows to face it when it moves.
public class AdventureCameraTests
{
    [Fact]
    public void BillboardsFaceTheCameraAfterItMoves()
    {
        GameObject cam = new GameObject("AdventureCamera", typeof(Camera));
        MovableCamera movable = cam.AddComponent<MovableCamera>();
        GameObject billboard = new GameObject("Billboard");
        billboard.transform.position = new Vector3(3, 0, 4);
        movable.registerBillboard(billboard);

        cam.transform.position = new Vector3(0, 5, -10);
        movable.onCameraMove();

        Vector3 toCamera = (cam.transform.position - billboard.transform.position).normalized;
        // The billboard's back axis (0,0,-1), not +Z, is what must point at the camera; both
        // vectors are unit length, so 1e-3 is a tight match.
        Vector3 facing = billboard.transform.rotation * new Vector3(0, 0, -1);
        Assert.True((facing - toCamera).magnitude < 1e-3f, facing + " vs " + toCamera);

        movable.removeBillboard(billboard);
        cam.transform.position = new Vector3(10, 0, 0);
        movable.onCameraMove();
        // toCamera is still the direction from the first move, so the test passes only if the
        // rotation did not change when the camera went to (10,0,0).
        Assert.True((billboard.transform.rotation * new Vector3(0, 0, -1) - toCamera).magnitude < 1e-3f);
        Object.DestroyImmediate(cam);
        Object.DestroyImmediate(billboard);
    }
}
