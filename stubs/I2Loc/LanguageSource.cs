// Stand-in for the localisation library's term source component (not the real one): it holds
// nothing; the terms come from Resources/I2Languages.json.
using UnityEngine;

namespace I2.Loc
{
	public class LanguageSource : MonoBehaviour
	{
	}
}
