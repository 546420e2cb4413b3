/* Stand-in for the native video surface library that MoviePlayer imports. It keeps the surface's
   state (event base, texture size) and hands out a surface object and a texture handle; no video
   is decoded or drawn here. Built with cc -shared -fPIC into libOculusMediaSurface.so. */
#include <stdint.h>

static int initialized;
static int event_base;
static int texture_width, texture_height;
static struct { int width, height; } surface;
static uintptr_t native_texture;

void OVR_Media_Surface_Init(void) { initialized = 1; }

void OVR_Media_Surface_SetEventBase(int base) { event_base = base; }

void OVR_Media_Surface_SetTextureParms(int width, int height)
{
    texture_width = width;
    texture_height = height;
    surface.width = width;
    surface.height = height;
    native_texture = initialized ? (uintptr_t)&surface : 0;
}

void *OVR_Media_Surface_GetObject(void) { return initialized ? &surface : 0; }

void *OVR_Media_Surface_GetNativeTexture(void) { return (void *)native_texture; }
