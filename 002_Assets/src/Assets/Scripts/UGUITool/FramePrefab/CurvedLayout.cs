/*
 * Arranges the child RectTransforms of a UGUI layout group into a centered grid, row or column,
 * then can bend that flat arrangement onto a cylinder or a sphere around a view center. Unity's
 * layout pass first calls CalculateLayoutInputHorizontal, which centers each child's pivot and
 * anchors and marks them as driven. It then calls SetLayoutHorizontal and SetLayoutVertical, and
 * both of these run ProcessLayout. ProcessLayout always does the flat layout first, because the
 * curve step reads those flat positions. columnCount and rowCount carry the grid size from
 * CalculateGridParam to CalculateFlatPosition.
 */
using UnityEngine;
using UnityEngine.UI;
using GalvaRio;
using GalvaRio.ExComponent;

namespace PanoramaVideoDemo.UI
{
    /// <summary>
    /// Curved layout.
    /// </summary>
    public class CurvedLayout : LayoutGroup
    {
        /// <summary>
        /// 是否将物产排列为曲线
        /// </summary>
        [Header ("CurvedLayout")]
        [SerializeField]
        bool enableCurve = false;
        /// <summary>
        /// 曲线的方式
        /// </summary>
        [SerializeField]
        private CurveMode curveMode = CurveMode.Cylinder;
        /// <summary>
        /// 是否将曲线上的元素旋转为与中心点垂直
        /// </summary>
        [SerializeField]
        private bool itemZEulerReset = false;

        /// <summary>
        /// 曲线半径
        /// </summary>
        [SerializeField, Range(0.1f, 9f)]
        float curveRadius = 4f;
        /// <summary>
        /// 排列方式
        /// </summary>
        [Header ("Grid")]
        [SerializeField]
        UILayoutMode m_layoutMode = UILayoutMode.Grid;
        /// <summary>
        /// 元素足够多时才使用排列
        /// </summary>
        [SerializeField]
        int minItemRequirement;
        /// <summary>
        /// 节点X距离
        /// </summary>
        [SerializeField]
        int itemXDistance;
        /// <summary>
        /// 节点Y距离
        /// </summary>
        [SerializeField]
        int itemYDistance;
        /// <summary>
        /// 限制排列的最大行数
        /// </summary>
        [SerializeField]
        int maxRows;

        /// <summary>
        /// 排版的布局方式
        /// </summary>
        UILayoutMode layoutMode
        {
            get
            {
                // With fewer children than minItemRequirement the serialized mode is ignored and
                // the items form one row; with the default of 0 the serialized mode always
                // applies.
                if (rectChildren.Count < minItemRequirement)
                {
                    // no need to display grid
                    return UILayoutMode.Horizontal;
                }
                return m_layoutMode;
            }
        }

        /// <summary>
        /// 是否朝向视窗中心显示
        /// </summary>
        [Header ("Center")]
        [SerializeField]
        private bool lookatViewCenter = false;
        /// <summary>
        /// 视窗中心物体Transform
        /// </summary>
        [SerializeField]
        private Transform viewCenterObject;
        /// <summary>
        /// 元素是否朝向圆弧圆心显示
        /// </summary>
        [SerializeField]
        private bool itemLookAtCenter;

        /// <summary>
        /// 视窗中心点
        /// </summary>
        private Vector3 viewCenter;


        /// <summary>
        /// Written by CalculateGridParam and read by CalculateFlatPosition, so the grid size must
        /// be computed before any position in the same pass.
        /// </summary>
        protected int columnCount;
        protected int rowCount;
        /// <summary>
        /// 画布initialized时
        /// </summary>
        protected override void OnEnable()
        {
            // A centered pivot puts rectTransform.position at the middle of the layout, which the
            // curve math uses as the plane center.
            Vector2 middlePivot = new Vector2(0.5f, 0.5f);
            if (rectTransform.pivot != middlePivot)
            {
                rectTransform.pivot = middlePivot;
            }
            base.OnEnable();
        }
        /// <summary>
        /// Calculate horizontal
        /// </summary>
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            // This runs before the SetLayout calls, so every child already has a centered pivot
            // and anchors when positions are written.
            SetChildren();
        }

        /// <summary>
        /// Calculate vertical layout
        /// not work
        /// </summary>
        public override void CalculateLayoutInputVertical()
        {
        }

        void SetChildren()
        {
            foreach (RectTransform item in rectChildren)
            {
                item.pivot = new Vector2(0.5f, 0.5f);
                item.anchorMax = new Vector2(0.5f, 0.5f);
                item.anchorMin = new Vector2(0.5f, 0.5f);
                // Registering these properties as driven makes the layout own them; manual edits
                // are overwritten on the next pass.
                m_Tracker.Add(this, item,
                    DrivenTransformProperties.AnchoredPositionX |
                    DrivenTransformProperties.AnchoredPositionY |
                    DrivenTransformProperties.AnchoredPosition3D |
                    DrivenTransformProperties.Pivot |
                    DrivenTransformProperties.Anchors |
                    DrivenTransformProperties.Rotation);
            }
        }

        /// <summary>
        /// Sets the layout horizontal.
        /// </summary>
        public override void SetLayoutHorizontal()
        {
            ProcessLayout();
        }

        /// <summary>
        /// Sets the layout vertical.
        /// </summary>
        public override void SetLayoutVertical()
        {
            // Running ProcessLayout for both axes is harmless because each run starts again from
            // freshly computed flat positions and identity rotations.
            ProcessLayout();
        }


        void ProcessLayout()
        {
            SetFlatLayout();
            if (enableCurve)
            {
                SetCurveLayout();
            }
        }

        void SetFlatLayout()
        {
            // calculate how many row and column since it's auto layout
            CalculateGridParam();
            // The center index is the midpoint of the grid. For 3 columns and 2 rows it is (1,
            // 0.5), so item 4 lands in row 1, column 1, at x = 0 and y = -0.5 * itemYDistance.
            Vector2 centerIndexRef = new Vector2((columnCount - 1) / 2f, (rowCount - 1) / 2f);
            // set position
            for (int i = 0; i < rectChildren.Count; i++)
            {
                rectChildren[i].anchoredPosition3D = CalculateFlatPosition(i, centerIndexRef).ToVector3();
                // The rotation is reset on every pass so that rotations from a previous curve step
                // don't build up.
                rectChildren[i].localRotation = Quaternion.identity;
            }
        }


        void CalculateGridParam()
        {

            // Keeps the row cap at least 1, so a capped rowCount can never be zero.
            if (maxRows <= 0)
                maxRows = 1;
            var itemCount = rectChildren.Count;
            switch (layoutMode)
            {
                case UILayoutMode.Grid:
                    // this is for grid
                    // the case that rowCount < columnCount
                    rowCount = Mathf.RoundToInt(Mathf.Sqrt(itemCount));
                    // Rows come from the rounded square root, and columns from enough slots to
                    // hold all items. For example, 10 items give 3 rows and 4 columns, and 2 items
                    // give 1 row and 2 columns.
                    columnCount = Mathf.CeilToInt(1f * itemCount / rowCount);
                    break;
                case UILayoutMode.Horizontal:
                    rowCount = 1;
                    columnCount = itemCount;
                    break;
                case UILayoutMode.Vertical:
                    rowCount = itemCount;
                    columnCount = 1;
                    break;
                default:
                    break;
            }
            // The row cap then widens the grid. For example, Vertical with 5 items and maxRows 2
            // becomes 2 rows of 3 columns.
            if (rowCount > maxRows)
            {
                rowCount = maxRows;
                columnCount = Mathf.CeilToInt(1f * itemCount / rowCount);
            }
        }
        /// <summary>
        /// Items fill row by row from the top-left. Y grows upward, so row 0 is the top row.
        /// </summary>
        Vector2 CalculateFlatPosition(int itemIndex, Vector2 centerIndexRef)
        {
            // index of every row
            int indexY = itemIndex / columnCount;
            // index of every column
            int indexX = itemIndex % columnCount;
            // X= (index-center) * lenght
            float x = (indexX - centerIndexRef.x) * itemXDistance;
            // Y = (center-index)*height
            float y = (centerIndexRef.y - indexY) * itemYDistance;

            return new Vector2(x, y);
        }

        #region Curved Layout
        enum CurveMode
        {
            /// <summary>
            /// 圆柱形
            /// </summary>
            Cylinder,
            /// <summary>
            /// 半圆形
            /// </summary>
            Hemisphere,
        }


        /// <summary>
        /// First picks the view center that the curve bends around, then applies the chosen curve
        /// shape to the flat positions that are already set.
        /// </summary>
        void SetCurveLayout()
        {
            /// Curve Layout
            // 此时已经有由正常自动排版排好版的子物体了
            // 下面只需要对子物体的位置进行设置即可
            // 子物体为rectChildren类型

            // 首先设置中心点
            if (lookatViewCenter)
            {
                // 朝向视窗中心
                // 随机器的移动而移动，每帧设置
                if (viewCenterObject != null)
                {
                    viewCenter = viewCenterObject.position;
                }
                else
                {
                    // With no view center object set, the user's center position is used instead;
                    // it is re-read on every layout pass.
                    viewCenter = UserRigManager.GetUserCenterPosition();
                }

                // Turns the whole group so that its forward axis points from the view center
                // through the panel.
                rectTransform.forward = rectTransform.position - viewCenter;
            }
            else
            {
                // curveRadius is only used here: the view center sits that far behind the group,
                // along its negative forward axis.
                viewCenter = rectTransform.position - rectTransform.forward * curveRadius;
            }


            switch (curveMode)
            {
                case CurveMode.Cylinder:
                    SetCurveSylinderLayout();
                    break;
                case CurveMode.Hemisphere:
                    SetCurveHemisphereLayout();
                    break;
                default:
                    break;
            }

        }


        /// <summary>
        /// Cylinder Layout
        /// </summary>
        void SetCurveSylinderLayout()
        {

            foreach (var item in rectChildren)
            {
                // 圆柱形变换
                // 圆柱形变换可以是半径自动固定，不需要给出半径参数


                // 先计算item当前在圆柱体上的投影点
                // 点为自己Z轴方向与圆柱轴线的点
                Vector3 itemPos = item.position;
                // pointOnChord lies on the group's vertical center line at the item's height.
                // touchPointOnCircle lies at the same height but at the view center's depth, on
                // the cylinder's axis. Items therefore bend only horizontally, and each row keeps
                // its height.
                Vector3 pointOnChord = rectTransform.TransformPoint(Vector3.zero.SetOneValue(MethodExtend.CoordinateAxis.y, item.localPosition.y));
                // 实际点为
                Vector3 touchPointOnCircle = rectTransform.TransformPoint(new Vector3(0, item.localPosition.y, rectTransform.InverseTransformPoint(viewCenter).z));
                // 把点转换到球面上
                item.position = TransformPositionFromPlaneToSphere(itemPos, pointOnChord, touchPointOnCircle);


                // 然后要求object朝向转换体的圆心轴线方向
                // 如果不做此设置
                // 则物体朝向会往外展开很大
                if (itemLookAtCenter)
                {
                    // Facing the view center itself tilts items up or down with their height.
                    // Facing the axis point at the item's own height keeps them upright.
                    item.forward = item.position - viewCenter;
                }
                else
                {
                    item.forward = item.position - touchPointOnCircle;
                }
                // Assigning forward can add roll, so only the local Z angle is cleared.
                if (itemZEulerReset)
                {
                    // 垂直方向不需要旋转
                    // 将z轴旋转设置为0
                    item.localEulerAngles = item.localEulerAngles.SetOneValue(MethodExtend.CoordinateAxis.z, 0f);
                }
            }

        }

        /// <summary>
        /// Hemisphere Layout
        /// </summary>


        void SetCurveHemisphereLayout()
        {
            // Uses the group's own position as the plane center, so offsets in any direction wrap
            // around, placing items on a sphere centered at the view center.
            foreach (var item in rectChildren)
            {
                // 半球形
                // 正确方式应该是计算X和Y轴的方向与大小
                // 但是更加简便的是以物体自身为半径计算球形控制
                // 当前物体的Z坐标作为半径乘以当前各个物体的位置方向的单位矢量，然后加上球心坐标即为最终位置
                item.position = TransformPositionFromPlaneToSphere(item.position, rectTransform.position, viewCenter);
                // 元素需要朝向球心
                item.forward = item.position - viewCenter;
                if (itemZEulerReset)
                {
                    // 垂直方向不需要旋转
                    // 将z轴旋转设置为0
                    item.localEulerAngles = item.localEulerAngles.SetOneValue(MethodExtend.CoordinateAxis.z, 0f);
                }
            }
        }

        /// <summary>
        /// The flat offset becomes an arc length: angle = offset / distance in radians. For
        /// example, with distance 4 and an item 2 units off center, the angle is 0.5 rad (about
        /// 28.6°) from the front direction.
        /// </summary>
        Vector3 TransformPositionFromPlaneToSphere(Vector3 sourcePosition, Vector3 planeCenter, Vector3 sphereCenter)
        {
            // 1 求出平面图形上的物体与球心的距离
            float radius = (sourcePosition - planeCenter).magnitude;
            // 2 求出球心和结果投影点的距离
            float distance = Vector3.Distance(planeCenter, sphereCenter);
            // 3 求出球心与平面中心的向量 
            float angle = radius / distance;
            Vector3 ap = planeCenter - sphereCenter;
            Vector3 ab = sourcePosition - planeCenter;
            // Rotates the center-to-plane vector toward the item's offset direction, keeping its
            // length equal to distance. RotateTowards stops at its target, so this step alone
            // cannot pass a quarter turn.
            Vector3 newAp = Vector3.RotateTowards(ap, ab, angle, 1).normalized * distance;
            // Above 1 radian the rotation starts instead from the offset direction and turns
            // toward the sphere center by the amount past a quarter turn. For example, angle 2
            // gives 90° plus 0.43 rad, which is about 2 rad in total.
            if (angle > 1f)
            {
                angle -= Mathf.PI / 2f;
                newAp = Vector3.RotateTowards(sourcePosition - planeCenter, sphereCenter - planeCenter, angle, 1).normalized * distance;
            }
            // The result lies on a sphere of radius distance around sphereCenter.
            return sphereCenter + newAp;
        }
        #endregion //Curved Layout

    }
}
