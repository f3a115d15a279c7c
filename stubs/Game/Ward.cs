/*
 * Stand-in for the game's guard stone parts that the plugin strips or edits: the ward with its
 * model, effect and area marker, the effect area, and the guide point's text.
 */
using UnityEngine;

public class PrivateArea : MonoBehaviour
{
    public GameObject m_enabledEffect;
    public Renderer m_model;
    public GameObject m_areaMarker;
}

public class EffectArea : MonoBehaviour
{
}

public class GuidePoint : MonoBehaviour
{
    public Raven.RavenText m_text;
}

public class Raven : MonoBehaviour
{
    public struct RavenText
    {
        public string m_topic;
        public string m_text;
    }
}
