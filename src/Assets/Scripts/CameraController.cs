/*
 * Drives an orthographic camera over the world for the active client. It reads keyboard, scroll
 * and modifier keys for pan and zoom, eases the zoom toward its target, and clamps the position so
 * the view stays within the world. A second camera, for the local cursor, copies the same
 * orthographic size.
 */
using UnityEngine;
using Mirror;

public class CameraController : MonoBehaviour
{
        public new Camera camera;

    [Header ("Zoom")]
        public float ZoomMin = 5f;
        public float ZoomMax = 15f;
        public float ZoomSpeed = 20f;
        public float ZoomSmoothSpeed = 5f;

        float zoomRaw;
        float zoomSmooth;
    [Header ("Move")]
        public float MoveSpeed = 5f;

        Vector2 moveInput;

    /// <summary>
    /// Ratio of view width to world width, kept between 1 and 100. For example, a 20-wide view on a
    /// 10-wide world gives 2.
    /// </summary>
    float bounds => Mathf.Clamp(cameraWidth/World.instance.worldWidth, 1, 100);
    /// <summary>
    /// The largest orthographic size allowed. With world width 10, bounds 1 and aspect 2, it is (12
    /// / 1 / 2) / 2 = 3.
    /// </summary>
    float zoomMaxBounds => ((World.instance.worldWidth + 2) / bounds / camera.aspect) / 2;

    public static CameraController instance;

    public float cameraHeight
    {
        get
        {
            return 2f * camera.orthographicSize;
        }
    }

    public float cameraWidth
    {
        get
        {
            return cameraHeight * camera.aspect;
        }
    }

    void Awake() {
        instance = this;
    }

    void Start()
    {
        World.OnClientLoad.AddListener(() =>
        {
            transform.position = new Vector3(0, World.instance.worldHeight / 2, 0);
            // The target of 40 is clamped on the next UpdateZoom. Because zoomSmooth starts at 0,
            // the view opens at ZoomMin and eases outward to that target.
            zoomRaw = 40f;
            zoomSmooth = 0f;
        });
    }

    void Update()
    {
        if (!NetworkClient.active) return;
        // Input is ignored while chat is active, but zoom easing and clamping still run every
        // frame.
        if (!UIChatWidget.instance.active) UpdateInput();
        UpdateZoom();
        UpdatePosition();
    }

    public void SetPosition(Vector2 pos) {
        transform.position = pos;
        UpdatePosition();
    }

    void UpdateInput()
    {
        moveInput = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));

        // Scrolling up lowers the target size, which zooms in. Scrolling over the chat widget is
        // ignored.
        if (!UIChatWidget.instance.mouseHover) zoomRaw -= Input.GetAxisRaw("Mouse ScrollWheel") * ZoomSpeed;
        if (Input.GetKey(KeyCode.LeftControl)) zoomRaw += ZoomSpeed * Time.deltaTime;
        else if (Input.GetKey(KeyCode.LeftShift)) zoomRaw -= ZoomSpeed * Time.deltaTime;
    }

    public Camera localCursorCamera;

    void UpdateZoom()
    {
        zoomRaw = Mathf.Clamp(zoomRaw, ZoomMin, zoomMaxBounds);
        zoomSmooth = Mathf.Lerp(zoomSmooth, zoomRaw, ZoomSmoothSpeed * Time.deltaTime);

        camera.orthographicSize = Mathf.Clamp(zoomSmooth, ZoomMin, zoomMaxBounds);
        localCursorCamera.orthographicSize = camera.orthographicSize;
    }

    void UpdatePosition()
    {
        transform.Translate(moveInput * MoveSpeed * Time.deltaTime);

        float camPosXBounds = World.instance.worldWidth / 2f - cameraWidth / 2 + 0.5f;
        // The view's bottom edge can reach -0.5 and its top edge worldHeight + 0.5. The x range is
        // centered on 0 with the same half-unit slack.
        float camPosYBounds = World.instance.worldHeight - cameraHeight / 2f + 0.5f;

        transform.position = new Vector2(Mathf.Clamp(transform.position.x, -camPosXBounds, camPosXBounds), Mathf.Clamp(transform.position.y, cameraHeight/2f - 0.5f, camPosYBounds));
    }
}
