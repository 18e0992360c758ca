/*
 * Drag handle for one side of a Bézier graph key. Each frame it places itself at the key's in or
 * out tangent. When dragged, it turns the pointer position into a new tangent weight and slope,
 * which are written back to the curve. Offsets are measured against the neighbouring key on that
 * side, with a one-second step when there is none. Screen and graph coordinates convert both ways
 * through the keys container rect, the visible time and height window, and the UI scale factor.
 */
using Studio2.Scripts.Models.Sources.Graph.GraphSettings;
using Entities.Animation.AnimXCurves;
using EntityTypes;
using Studio.Scripts.Jalvorix.UI;
using Studio2.Scripts.Models.Sources.Graph;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.Views.GraphView.UI
{
    public class GraphKeyTangent : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        [SerializeField] GraphKeyEntry graphKeyEntry;
        /// <summary>
        /// True for the in-tangent handle, which works toward the previous key; false for the out
        /// handle, which works toward the next key.
        /// </summary>
        [SerializeField] bool isInWeight;

        [System.Serializable]
        public struct UI
        {
            public RectTransform container;
        }

        [SerializeField]
        UI ui;

        RectTransform parentRectTransform;
        GraphInterfaceEntry graphInterfaceEntry;

        GraphKey currentBezierKey;
        RectTransform currentRectTransform;
        /// <summary>
        /// Last non-zero time offset from key to dragged point, used as the slope denominator when
        /// the current offset is about zero.
        /// </summary>
        float lastValidTargetToOriginXDistance;
        /// <summary>
        /// Screen x from the last accepted move, used to pin the handle when the pointer gets too
        /// close to the key or crosses it.
        /// </summary>
        float lastAllowedXDistanceForHandle;

        IGraphSettings graphSettings => StudioUIManager.config.graphSettings;
        IUIScaler uiScaler => UIScaler.instance;

        /// <summary>
        /// Negated 2D cross product; for A=(1,0) and B=(0,1) it gives -1, so Left returns false.
        /// </summary>
        static float AngleDir(Vector2 A, Vector2 B)
        {
            return -A.x * B.y + A.y * B.x;
        }

        public static bool Left(Vector2 A, Vector2 B)
        {
            return AngleDir(A, B) > 0f;
        }

        void Awake()
        {
            if (graphKeyEntry == null)
            {
                graphKeyEntry = GetComponentInParent<GraphKeyEntry>();
            }

            // The parent is the key's own rect, and its screen position is the pivot for drag
            // clamping.
            parentRectTransform = UnityHelper.GetRectTransform(transform.parent);
            graphInterfaceEntry = GetComponentInParent<GraphInterfaceEntry>();
            // Replaces the serialized container with the keys container from the manager; all
            // screen/graph conversions below measure against this rect.
            ui.container = GetComponentInParent<GraphKeysManager>().GetKeysContainer();
            currentRectTransform = UnityHelper.GetRectTransform(gameObject);
        }

        void Start()
        {
            // Linear keys have no tangent to edit, so the handle is deactivated. That also stops
            // LateUpdate from running, and currentBezierKey is only assigned for Bézier keys.
            if (!graphKeyEntry.value.keyInfo.linearInterpolation)
            {
                if (graphKeyEntry == null)
                {
                    graphKeyEntry = GetComponentInParent<GraphKeyEntry>();
                }

                currentBezierKey = graphKeyEntry.value;
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        void LateUpdate()
        {
            // Repositions the handle from the stored tangent every frame, so it follows key edits
            // and changes to the visible window.
            var neighbour = GetNeighbouringKey();
            Vector2 currentBezierKeyPosition = new Vector2(currentBezierKey.keyInfo.time.GetSeconds(),
                currentBezierKey.keyInfo.value);
            Vector2 originPosition;

            if (neighbour == null)
            {
                originPosition = currentBezierKeyPosition;
            }
            else
            {
                originPosition = new Vector2(neighbour.keyInfo.time.GetSeconds(),
                    neighbour.keyInfo.value);
            }

            // Time gap to the neighbour in seconds, negative for the in side.
            var originXDistance = originPosition.x - currentBezierKeyPosition.x;
            var tangentValueModifier =
                isInWeight ? currentBezierKey.keyInfo.tanIn.x : currentBezierKey.keyInfo.tanOut.x;
            var tangentAngle =
                isInWeight ? currentBezierKey.keyInfo.tanIn.y : currentBezierKey.keyInfo.tanOut.y;

            // With no neighbour, a flat handle is drawn one third of a second to that side,
            // whatever tangent is stored.
            if (neighbour == null)
            {
                tangentValueModifier = 1 / 3f;
                tangentAngle = 0;
                originXDistance = isInWeight ? -1 : 1;
            }

            // Offset from the key: x is the weight times the time gap, and y is that x times the
            // slope. For example, a neighbour 3 s later, weight 1/3 and slope 2 give (1, 2).
            Vector2 bezierHandle =
                new Vector2(originXDistance * tangentValueModifier, originXDistance * tangentValueModifier * tangentAngle);

            currentRectTransform.position = UIPosition(currentBezierKeyPosition + bezierHandle);
        }

        Vector2 UIPosition(Vector2 handlePosition)
        {
            var position = ui.container.position;
            var rect = ui.container.rect;

            float scaleFactor = uiScaler.GetScaleFactor();
            // Graph time becomes a fraction of the window times the scale, then pixels from the
            // container position. With minTime 0, duration 10, scale 1 and time 2.5, the handle
            // sits at 0.25 of the rect width.
            float timeXPos = (handlePosition.x - (float)graphSettings.minTime) /
                             (graphSettings.totalDuration / scaleFactor);
            float valueYPos = (handlePosition.y - (float)graphSettings.minHeight) /
                              (graphSettings.totalHeight / scaleFactor);
            return new Vector2(position.x + timeXPos * rect.width,
                position.y + valueYPos * rect.height);
        }

        GraphKey GetNeighbouringKey()
        {
            KeyInfo keyInfo = new KeyInfo();
            // Previous index for the in handle, next for the out handle; an out-of-range index
            // means there is no neighbour.
            int neighbourIndex = currentBezierKey.keyInfo.index + (isInWeight ? -1 : 1);
            if (neighbourIndex < 0 || neighbourIndex >= graphInterfaceEntry.value.curve.keyCount)
            {
                return null;
            }

            // Only keyInfo is filled in the returned GraphKey; callers read just its time and
            // value.
            if (isInWeight)
            {
                ((FloatCurve)graphInterfaceEntry.value.curve).GetKeyInfo(
                    currentBezierKey.keyInfo.index - 1, ref keyInfo);
                return new GraphKey
                {
                    keyInfo = keyInfo,
                };
            }

            ((FloatCurve)graphInterfaceEntry.value.curve).GetKeyInfo(
                currentBezierKey.keyInfo.index + 1, ref keyInfo);

            return new GraphKey
            {
                keyInfo = keyInfo,
            };
        }

        bool ShouldLimitHandleInAxisX(float inputXposition, float parentXposition)
        {
            // Triggers when the pointer is within one screen unit of the key on x. It also
            // triggers when the pointer is on the wrong side: right of the key for the in handle,
            // left of it for the out handle.
            var noXaxisDistance = Mathf.Abs(inputXposition - parentXposition) <= 1;

            var hitOppositeAxis = isInWeight
                ? inputXposition > parentXposition
                : inputXposition < parentXposition;

            return noXaxisDistance || hitOppositeAxis;
        }

        /// <summary>
        /// Converts the pointer to graph space, keeps it on the handle's side of the key, moves the
        /// handle there, and derives the new tangent from it.
        /// </summary>
        public void Move(Vector3 inputPosition)
        {
            var neighbour = GetNeighbouringKey();
            var scaleFactor = uiScaler.GetScaleFactor();

            if (ShouldLimitHandleInAxisX(inputPosition.x, parentRectTransform.position.x))
            {
                inputPosition.x = lastAllowedXDistanceForHandle;
            }

            lastAllowedXDistanceForHandle = inputPosition.x;

            Vector2 inputData = new Vector2(
                XtoTime(inputPosition.x, scaleFactor),
                YtoPos(inputPosition.y, scaleFactor)
            );

            Vector2 parentPosition = new Vector2(
                XtoTime(parentRectTransform.position.x, scaleFactor),
                YtoPos(parentRectTransform.position.y, scaleFactor)
            );

            // The weight reference is the neighbouring key, or one second to the side without one,
            // matching the default that LateUpdate draws.
            Vector2 origin = neighbour != null
                ? new Vector2(neighbour.keyInfo.time.GetSeconds(), neighbour.keyInfo.value)
                : parentPosition + new Vector2(isInWeight ? -1f : 1f, 0f);

            Vector2 target = inputData;
            // Clamp in graph time, so the target never passes the key to the other side.
            target.x = isInWeight ? Mathf.Min(target.x, parentPosition.x) : Mathf.Max(target.x, parentPosition.x);

            // The same clamp in screen space for where the handle is drawn.
            inputPosition.x = isInWeight ? Mathf.Min(inputPosition.x, parentRectTransform.position.x) : Mathf.Max(inputPosition.x, parentRectTransform.position.x);

            currentRectTransform.position = inputPosition;

            (float valueModifier, float angle) = TangentValue(parentPosition, target, origin);

            // Tangents count as locked when both sides carry the same weight. Left Control forces
            // unlocked and Left Shift forces locked; Shift wins when both are held.
            var lockedTangent = currentBezierKey.keyInfo.tanIn.x == currentBezierKey.keyInfo
                .tanOut.x;

            if (Input.GetKey(KeyCode.LeftControl))
                lockedTangent = false;
            if (Input.GetKey(KeyCode.LeftShift))
                lockedTangent = true;

            // The dragged handle's weight and slope land in the key and its curve; a locked tangent keeps both slopes equal
            var keyInfo = currentBezierKey.keyInfo;
            if (isInWeight)
            {
                keyInfo.tanIn = new KeyTangent(valueModifier, angle);
                if (lockedTangent) keyInfo.tanOut = new KeyTangent(keyInfo.tanOut.x, angle);
            }
            else
            {
                keyInfo.tanOut = new KeyTangent(valueModifier, angle);
                if (lockedTangent) keyInfo.tanIn = new KeyTangent(keyInfo.tanIn.x, angle);
            }
            currentBezierKey.keyInfo = keyInfo;
            ((FloatCurve)graphInterfaceEntry.value.curve).SetKeyInfo(keyInfo);
            // Redraws the graph after the curve has changed.
            graphInterfaceEntry.RefreshGraph();
        }

        (float, float) TangentValue(Vector2 origin, Vector2 target, Vector2 destination)
        {
            // Weight is the key-to-target time span over the key-to-reference span, and slope runs
            // from key to target. For example, key (0,0), target (1,2) and reference at 3 s give
            // weight 1/3 and slope 2.
            float angle;
            if (!Mathf.Approximately(target.x - origin.x, 0f))
            {
                angle = (target.y - origin.y) / (target.x - origin.x);
                lastValidTargetToOriginXDistance = target.x - origin.x;
            }
            else
            {
                // Vertical drag directly over the key: the previous non-zero offset stands in as
                // the denominator.
                angle = (target.y - origin.y) / lastValidTargetToOriginXDistance;
            }

            var valueDistance = destination.x - origin.x;
            var inputTangentValueDistance = target.x - origin.x;
            return (1 / valueDistance * inputTangentValueDistance, angle);
        }

        float XtoTime(float x, float scaleFactor)
        {
            // Inverse of UIPosition. With width 200, scale 1, a 50-pixel offset, minTime 0 and
            // duration 8, the result is 2 s.
            var distance = (x - ui.container.position.x) /
                           ui.container.rect.width / scaleFactor;
            return (float)graphSettings.minTime +
                   distance * graphSettings.totalDuration;
        }

        float YtoPos(float y, float scaleFactor)
        {
            var distance = (y - ui.container.position.y) /
                           ui.container.rect.height / scaleFactor;
            return (float)graphSettings.minHeight +
                   distance * graphSettings.totalHeight;
        }

        public void OnDrag(PointerEventData eventData)
        {
            Move(eventData.position);
            // Each drag event is marked used once the handle has consumed it.
            eventData.Use();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            eventData.Use();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            eventData.Use();
        }
    }
}
