/*
 * Loads two prepared scenes through the GameTest helpers and checks what each one sets up. One
 * scene goes straight into level one, stage one, with the game panel, the saucer and the figures
 * present. The other holds a CombineMeshes prop, and a menu command merges its child meshes into
 * the prop's own mesh, collider and material, and can also write the result to an asset file.
 */
using UnityEngine;
using Xunit;

public class SceneTests : GameTest
{
    [Fact]
    public void ATestSceneStartsLevelOneStageOneAtOnce()
    {
        Restart("TesterOneTestScene");
        Run("wait 3");

        Assert.False(Shown<StartPanel>());
        Assert.True(Shown<GamePanel>());
        Assert.Equal("STAGE 1", Element<UnityEngine.UI.Text>(UI.instance.GetPanel<GamePanel>(), "T_LEVEL_STAGE").text);
        Assert.NotNull(GameController.instance.GetSpaceshipController());
        Assert.NotEmpty(GameController.instance.GetSpacemanAis());
    }

    [Theory]
    [InlineData("Combine")]
    [InlineData("Combine and Save")]
    public void CombineMergesTheChildMeshesIntoTheObjectsOwn(string command)
    {
        Restart("TesterTwoTestScene");
        CombineMeshes prop = Object.FindObjectOfType<CombineMeshes>();
        MeshFilter[] parts = prop.GetComponentsInChildren<MeshFilter>();
        // Taken in world space before the merge, so the later Contains check needs the merged mesh
        // to hold that same point.
        Vector3 top = parts[3].transform.TransformPoint(parts[3].sharedMesh.vertices[4]);

        Run("menu " + command);

        Mesh mesh = prop.GetComponent<MeshFilter>().mesh;
        Assert.Equal(15, mesh.vertices.Length);
        Assert.Contains(top, mesh.vertices);
        Assert.Same(parts[1].GetComponent<Renderer>().sharedMaterial, prop.GetComponent<Renderer>().sharedMaterial);
        // Index 0 is skipped because GetComponentsInChildren lists the prop's own MeshFilter
        // first, and only the children's renderers are expected to be off.
        for (int i = 1; i < parts.Length; i++)
        {
            Assert.False(parts[i].GetComponent<Renderer>().enabled);
        }
        Assert.Same(mesh, prop.GetComponent<MeshCollider>().sharedMesh);
        // Combined again, the object's own mesh is left out.
        Run("menu Combine");
        Assert.Equal(15, prop.GetComponent<MeshFilter>().mesh.vertices.Length);
        string asset = System.IO.Path.GetFullPath("Assets/Prop_Machinery.asset");
        // Only the saving command writes the asset, and deleting it means a later run starts
        // without the file.
        if (command == "Combine and Save")
        {
            Assert.StartsWith("vertices 15", System.IO.File.ReadAllText(asset));
            System.IO.File.Delete(asset);
        }
    }
}
