/* Stand-in for the product licence libraries (PrinotixFusion.dlo and the <Product>.License.dll files)
   under Mono: ApplyLicense refuses every licence (3, "license is invalid"); GetErrorMessage gives the
   UTF-16 text for a result code. */
#include <uchar.h>

int ApplyLicense(const char *file) { (void)file; return 3; }

const char16_t *GetErrorMessage(int code)
{
	switch (code) {
	case 1: return u"Demo license activated.";
	case 2: return u"Lease license activated.";
	case 3: return u"The license is invalid.";
	case 7: return u"The license could not be applied. Please try again.";
	case 8: return u"Full license activated.";
	case 9: return u"Measurement license activated.";
	case 10: return u"The demo license has expired.";
	default: return u"The license could not be checked.";
	}
}
