/*
 * Stand-in for Windows' shlwapi.dll, which Mono lacks: only StrCmpLogicalW, which
 * NaturalOrderStringComparer calls. Built by the test project as libshlwapi.so.
 * Letters compare without regard to case, and a run of digits compares by its number,
 * so "2.jpg" comes before "10.jpg".
 */
typedef unsigned short wchar16;

static int is_digit(wchar16 c)
{
	return c >= '0' && c <= '9';
}

static wchar16 lower(wchar16 c)
{
	return (c >= 'A' && c <= 'Z') ? (wchar16)(c - 'A' + 'a') : c;
}

int StrCmpLogicalW(const wchar16 *s1, const wchar16 *s2)
{
	while (*s1 && *s2) {
		if (is_digit(*s1) && is_digit(*s2)) {
			const wchar16 *e1, *e2;
			while (*s1 == '0')
				s1++;
			while (*s2 == '0')
				s2++;
			for (e1 = s1; is_digit(*e1); e1++)
				;
			for (e2 = s2; is_digit(*e2); e2++)
				;
			/* Without leading zeros, the longer run is the larger number. */
			if (e1 - s1 != e2 - s2)
				return (e1 - s1 < e2 - s2) ? -1 : 1;
			for (; s1 < e1; s1++, s2++) {
				if (*s1 != *s2)
					return (*s1 < *s2) ? -1 : 1;
			}
			continue;
		}
		if (lower(*s1) != lower(*s2))
			return (lower(*s1) < lower(*s2)) ? -1 : 1;
		s1++;
		s2++;
	}
	if (*s1)
		return 1;
	return *s2 ? -1 : 0;
}
