/* Stand-in for the CPLEX callable-library functions that CplexSolver.GetPresolvedModel imports, built
 * under the four file names the adapters import (Cplex11.dll, Cplex124.dll, cplex125.dll, Cplex126.dll).
 * A presolve is solver internals: this one removes nothing and writes the problem it read, with an
 * objective offset of 0. A problem is the text of the file it was read from, and the name it was given,
 * which replaces the name on the text's NAME line when the problem is written. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { char *text; char *name; } problem;

static char *read_file(const char *name)
{
    FILE *file = fopen(name, "rb");
    if (!file)
        return NULL;
    fseek(file, 0, SEEK_END);
    long size = ftell(file);
    fseek(file, 0, SEEK_SET);
    char *text = malloc(size + 1);
    size_t read = fread(text, 1, size, file);
    text[read] = 0;
    fclose(file);
    return text;
}

static int write_file(const char *name, const problem *lp)
{
    FILE *file = fopen(name, "wb");
    if (!file || !lp->text)
        return 1422;
    char *line = strncmp(lp->text, "NAME", 4) ? strstr(lp->text, "\nNAME") : lp->text;
    if (line && line != lp->text)
        line++;
    if (lp->name && line)
    {
        char *rest = strchr(line, '\n');
        fprintf(file, "%.*sNAME %s\n%s", (int)(line - lp->text), lp->text, lp->name, rest ? rest + 1 : "");
    }
    else
        fputs(lp->text, file);
    fclose(file);
    return 0;
}

void *CPXopenCPLEX(int *status)
{
    *status = 0;
    return malloc(1);
}

void *CPXcreateprob(void *env, int *status, const char *name)
{
    *status = 0;
    return calloc(1, sizeof(problem));
}

int CPXreadcopyprob(void *env, problem *lp, const char *filename, const char *filetype)
{
    free(lp->text);
    lp->text = read_file(filename);
    return lp->text ? 0 : 1422;
}

int CPXpreslvwrite(void *env, problem *lp, const char *filename, double *objoff)
{
    *objoff = 0;
    return write_file(filename, lp);
}

int CPXwriteprob(void *env, problem *lp, const char *filename, const char *filetype)
{
    return write_file(filename, lp);
}

int CPXchgprobname(void *env, problem *lp, const char *probname)
{
    free(lp->name);
    lp->name = strdup(probname);
    return 0;
}

int CPXfreeprob(void *env, problem **lp)
{
    free((*lp)->text);
    free((*lp)->name);
    free(*lp);
    *lp = NULL;
    return 0;
}

int CPXcloseCPLEX(void **env)
{
    free(*env);
    *env = NULL;
    return 0;
}

char *CPXgeterrorstring(void *env, int errcode, char *buffer)
{
    snprintf(buffer, 1024, "CPLEX Error %d: the file could not be read or written.", errcode);
    return buffer;
}
