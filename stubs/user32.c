/*
 * Stand-in for user32.dll, the Windows window API, holding only the calls in Welmetia.Win32.USER32.
 * Each is done for real on the X display: a window handle is an X window id, the desktop window
 * is the root window, and the top-level windows are the root window's children.
 */
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

typedef struct { int left, top, right, bottom; } RECT;
typedef int (*EnumWindowsProc)(void *hWnd, void *lParam);

static Display *display;

static Display *GetDisplay(void)
{
	if (display == NULL)
		display = XOpenDisplay(NULL);
	return display;
}

void *GetDesktopWindow(void)
{
	if (GetDisplay() == NULL)
		return NULL;
	return (void *) DefaultRootWindow(display);
}

int GetWindowRect(void *hWnd, RECT *rect)
{
	XWindowAttributes attributes;
	Window child;
	int x, y;

	memset(rect, 0, sizeof(RECT));
	if (GetDisplay() == NULL || !XGetWindowAttributes(display, (Window) hWnd, &attributes))
		return 0;
	XTranslateCoordinates(display, (Window) hWnd, attributes.root, 0, 0, &x, &y, &child);
	rect->left = x;
	rect->top = y;
	rect->right = x + attributes.width;
	rect->bottom = y + attributes.height;
	return 1;
}

int IsWindowVisible(void *hWnd)
{
	XWindowAttributes attributes;

	if (GetDisplay() == NULL || !XGetWindowAttributes(display, (Window) hWnd, &attributes))
		return 0;
	return attributes.map_state == IsViewable;
}

int GetWindowText(void *hWnd, char *text, int maxCount)
{
	char *name = NULL;

	if (maxCount <= 0)
		return 0;
	text[0] = '\0';
	if (GetDisplay() == NULL || !XFetchName(display, (Window) hWnd, &name) || name == NULL)
		return 0;
	strncpy(text, name, maxCount - 1);
	text[maxCount - 1] = '\0';
	XFree(name);
	return (int) strlen(text);
}

int EnumWindows(EnumWindowsProc callback, void *lParam)
{
	Window root, parent, *children = NULL;
	unsigned int count, i;

	if (GetDisplay() == NULL || !XQueryTree(display, DefaultRootWindow(display), &root, &parent, &children, &count))
		return 0;
	for (i = 0; i < count; i++) {
		if (!callback((void *) children[i], lParam))
			break;
	}
	if (children != NULL)
		XFree(children);
	return 1;
}
