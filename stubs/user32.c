/*
 * Stand-in for Windows' user32, built as libUser32.so (and libuser32.so beside it) and found
 * through LD_LIBRARY_PATH. Only the two calls the update tool makes, on the X server that Mono's
 * Windows Forms draws on: FindWindow finds a window by its title, and SendMessage closes it on
 * WM_CLOSE the way a window manager does (WM_DELETE_WINDOW), which Mono turns into WM_CLOSE.
 */
#include <string.h>
#include <X11/Xlib.h>

#define WM_CLOSE 0x0010

static Window Find_Window(Display *display, Window window, const char *title)
{
	Window root, parent, *children = NULL, found = 0;
	unsigned int count, i;
	char *name = NULL;

	if (XFetchName(display, window, &name) && name != NULL)
	{
		if (strcmp(name, title) == 0)
			found = window;
		XFree(name);
	}

	if (found == 0 && XQueryTree(display, window, &root, &parent, &children, &count))
	{
		for (i = 0; i < count && found == 0; i++)
			found = Find_Window(display, children[i], title);
		if (children != NULL)
			XFree(children);
	}

	return found;
}

/* The window whose title is title, as the handle; 0 when there is none. */
void *FindWindow(const char *class_name, const char *title)
{
	Display *display = XOpenDisplay(NULL);
	Window found = 0;

	(void)class_name;
	if (display == NULL)
		return NULL;

	if (title != NULL)
		found = Find_Window(display, DefaultRootWindow(display), title);

	XCloseDisplay(display);
	return (void *)found;
}

/* WM_CLOSE asks the window to close; other messages do nothing. */
void *SendMessage(void *window, unsigned int message, long w_param, long l_param)
{
	Display *display;
	XEvent event;

	(void)w_param;
	(void)l_param;
	if (message != WM_CLOSE || (display = XOpenDisplay(NULL)) == NULL)
		return NULL;

	memset(&event, 0, sizeof(event));
	event.xclient.type = ClientMessage;
	event.xclient.window = (Window)window;
	event.xclient.message_type = XInternAtom(display, "WM_PROTOCOLS", False);
	event.xclient.format = 32;
	event.xclient.data.l[0] = XInternAtom(display, "WM_DELETE_WINDOW", False);
	event.xclient.data.l[1] = CurrentTime;
	XSendEvent(display, (Window)window, False, NoEventMask, &event);

	XCloseDisplay(display);
	return NULL;
}
