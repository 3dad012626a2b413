// Stand-in for Unity Standard Assets' BlurEffect image effect: keeps its shader; nothing is drawn.
using UnityEngine;

public class BlurEffect : MonoBehaviour
{
	public Shader blurShader;
}
