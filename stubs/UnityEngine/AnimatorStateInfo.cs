// Stand-in for UnityEngine.AnimatorStateInfo: the state an Animator is in - its name hash (of the full "Layer.State"
// path), IsName (full path or short name) and normalized time.
namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		private readonly string _fullPath;

		internal AnimatorStateInfo(string fullPath, float normalizedTime)
		{
			_fullPath = fullPath;
			this.normalizedTime = normalizedTime;
		}

		public float normalizedTime { get; private set; }

		public int nameHash { get { return string.IsNullOrEmpty(_fullPath) ? 0 : Animator.StringToHash(_fullPath); } }

		public bool IsName(string name)
		{
			return !string.IsNullOrEmpty(_fullPath) && (name == _fullPath || name == _fullPath.Substring(_fullPath.IndexOf('.') + 1));
		}
	}
}
