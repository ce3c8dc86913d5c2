// Stand-in for the ixvanor platform's LMS product: courses, students, rounds, enrolments, classes and trails as plain data.
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.Produtos.LMS.Entidades;
using br.ixvanor.produto.core.dominio.Produtos.LMS.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.LMS.ObjetosValor;
using br.ixvanor.produto.lms.dominio.Entidades;

namespace br.ixvanor.produto.core.dominio.Produtos.LMS.ObjetosValor
{
    public enum AvaliacaoPesquisaRealizacaoTipo { AntesDoInicioDoCurso = 1, DuranteOCurso = 2, DepoisDaConclusaoDoCurso = 3 }
    public enum CursoAvaliacaoPesquisaRealizacaoTipo { AntesDoInicioDoCurso = 1, DuranteOCurso = 2, DepoisDaConclusaoDoCurso = 3 }
    public enum CursoOnlineAlunoStatus { Cursando = 1, Concluido = 2, Reprovado = 3 }
    public enum CursoUsuarioStatus { Curso = 1, Concluido = 2, Aprovado = 3, Reprovado = 4 }
}

namespace br.ixvanor.produto.core.dominio.Produtos.LMS.Entidades.Interfaces
{
    public interface ICurso : IEntidadeBase
    {
        string Nome { get; }
        IEnumerable<IAluno> Alunos { get; }
        IEnumerable<IAula> Aulas { get; }
        IEnumerable<ICursoAvaliacaoPesquisa> AvaliacoesPesquisas { get; }
    }

    public interface ICursoAvaliacaoPesquisa : IEntidadeBase
    {
        ICurso Curso { get; }
        int IdAvaliacaoPesquisa { get; }
        AvaliacaoPesquisaRealizacaoTipo RealizacaoTipo { get; }
    }

    public interface IAula : IEntidadeBase { IEnumerable<ITurma> Turmas { get; } }
    public interface ITurma : IEntidadeBase { IEnumerable<IAluno> AlunosAprovados { get; } }

    public interface ICursoOnlineAluno : IEntidadeBase
    {
        IAluno Aluno { get; }
        ICurso CursoOnline { get; }
        int Rodada { get; }
        CursoOnlineAlunoStatus Status { get; }
        void AlterarCursoOnlineAlunoStatus(CursoOnlineAlunoStatus status);
    }

    public interface IMatriculaAula : IEntidadeBase
    {
        CursoUsuarioStatus Status { get; }
        void AlterarStatusMatricula(CursoUsuarioStatus status);
    }

    public interface IMatriculaCursoPresencial : IEntidadeBase
    {
        ICurso Curso { get; }
        CursoUsuarioStatus Status { get; }
        IEnumerable<IMatriculaAula> MatriculasAulas { get; }
        void AlterarStatusPresencial(CursoUsuarioStatus status);
    }

    public interface IAluno : IEntidadeBase
    {
        IUsuario Usuario { get; }
        IEnumerable<ICurso> Cursos { get; }
        IEnumerable<ICursoOnlineAluno> CursosOnlineAluno { get; }
        IEnumerable<IMatriculaCursoPresencial> MatriculasCursoPresencial { get; }
        IEnumerable<ICursoOnlineAluno> ObterRodadasDoAlunoNoCurso(int idCurso);
        ICursoOnlineAluno ObterUltimaRodadaDoAlunoNoCurso(ICurso curso);
    }

    public interface IItemSubTrilha { int IdConteudo { get; } }
    public interface ISubTrilha : IEntidadeBase { IEnumerable<IItemSubTrilha> ItensSubTrilha { get; } }
}

namespace br.ixvanor.produto.core.dominio.Produtos.LMS.Entidades
{
    public class Curso : EntidadeBase, ICurso
    {
        public string Nome { get; set; }
        public List<Aluno> Alunos { get; set; } = new List<Aluno>();
        public List<Aula> Aulas { get; set; } = new List<Aula>();
        public List<CursoAvaliacaoPesquisa> AvaliacoesPesquisas { get; set; } = new List<CursoAvaliacaoPesquisa>();
        IEnumerable<IAluno> ICurso.Alunos => Alunos;
        IEnumerable<IAula> ICurso.Aulas => Aulas;
        IEnumerable<ICursoAvaliacaoPesquisa> ICurso.AvaliacoesPesquisas => AvaliacoesPesquisas;
    }

    public class Aula : EntidadeBase, IAula
    {
        public List<Turma> Turmas { get; set; } = new List<Turma>();
        IEnumerable<ITurma> IAula.Turmas => Turmas;
    }

    public class Turma : EntidadeBase, ITurma
    {
        public List<Aluno> AlunosAprovados { get; set; } = new List<Aluno>();
        IEnumerable<IAluno> ITurma.AlunosAprovados => AlunosAprovados;
    }

    public class CursoOnlineAluno : EntidadeBase, ICursoOnlineAluno
    {
        public Aluno Aluno { get; set; }
        public Curso CursoOnline { get; set; }
        public int Rodada { get; set; }
        public CursoOnlineAlunoStatus Status { get; set; }
        IAluno ICursoOnlineAluno.Aluno => Aluno;
        ICurso ICursoOnlineAluno.CursoOnline => CursoOnline;
        public void AlterarCursoOnlineAlunoStatus(CursoOnlineAlunoStatus status) => Status = status;
    }

    public class MatriculaAula : EntidadeBase, IMatriculaAula
    {
        public CursoUsuarioStatus Status { get; set; }
        public void AlterarStatusMatricula(CursoUsuarioStatus status) => Status = status;
    }

    public class MatriculaCursoPresencial : EntidadeBase, IMatriculaCursoPresencial
    {
        public Curso Curso { get; set; }
        public CursoUsuarioStatus Status { get; set; }
        public List<MatriculaAula> MatriculasAulas { get; set; } = new List<MatriculaAula>();
        ICurso IMatriculaCursoPresencial.Curso => Curso;
        IEnumerable<IMatriculaAula> IMatriculaCursoPresencial.MatriculasAulas => MatriculasAulas;
        public void AlterarStatusPresencial(CursoUsuarioStatus status) => Status = status;
    }

    public class Aluno : EntidadeBase, IAluno
    {
        public Usuario Usuario { get; set; }
        public List<Curso> Cursos { get; set; } = new List<Curso>();
        public List<CursoOnlineAluno> CursosOnlineAluno { get; set; } = new List<CursoOnlineAluno>();
        public List<MatriculaCursoPresencial> MatriculasCursoPresencial { get; set; } = new List<MatriculaCursoPresencial>();
        IUsuario IAluno.Usuario => Usuario;
        IEnumerable<ICurso> IAluno.Cursos => Cursos;
        IEnumerable<ICursoOnlineAluno> IAluno.CursosOnlineAluno => CursosOnlineAluno;
        IEnumerable<IMatriculaCursoPresencial> IAluno.MatriculasCursoPresencial => MatriculasCursoPresencial;

        public IEnumerable<ICursoOnlineAluno> ObterRodadasDoAlunoNoCurso(int idCurso) =>
            CursosOnlineAluno.Where(x => x.CursoOnline.Id == idCurso).OrderBy(x => x.Rodada).ToList();

        public ICursoOnlineAluno ObterUltimaRodadaDoAlunoNoCurso(ICurso curso) =>
            ObterRodadasDoAlunoNoCurso(curso.Id).LastOrDefault();
    }

    public class ItemSubTrilha : EntidadeBase, IItemSubTrilha
    {
        public int IdConteudo { get; set; }
    }

    public class SubTrilha : EntidadeBase, ISubTrilha
    {
        public string Nome { get; set; }
        public List<ItemSubTrilha> ItensSubTrilha { get; set; } = new List<ItemSubTrilha>();
        IEnumerable<IItemSubTrilha> ISubTrilha.ItensSubTrilha => ItensSubTrilha;
    }
}

namespace br.ixvanor.produto.core.dominio.Produtos.LMS.Entidades
{
    public class Trilha : EntidadeBase
    {
        public List<Usuario> Usuarios { get; set; } = new List<Usuario>();
    }
}

namespace br.ixvanor.produto.lms.dominio.Entidades
{
    public class CursoAvaliacaoPesquisa : EntidadeBase, ICursoAvaliacaoPesquisa
    {
        public Curso Curso { get; set; }
        public int IdAvaliacaoPesquisa { get; set; }
        public AvaliacaoPesquisaRealizacaoTipo RealizacaoTipo { get; set; }
        ICurso ICursoAvaliacaoPesquisa.Curso => Curso;
    }
}

namespace br.ixvanor.produto.lms.dominio.Repositorios
{
    public interface IRepositorioCursoAvaliacaoPesquisa : IRepositorio<CursoAvaliacaoPesquisa>
    {
        CursoAvaliacaoPesquisa ObterCursoAvaliacaoPesquisaPorAvalPesquisaECurso(int idAvaliacaoPesquisa, int idCurso);
    }

    public interface IRepositorioAluno : IRepositorio<Aluno>
    {
        Aluno ObterPorIdPessoa(int idPessoa);
    }
}

namespace br.ixvanor.produto.lms.dominio.Servicos
{
    public interface IServicoSubTrilha
    {
        IEnumerable<ISubTrilha> ObterTodasLazy();
    }

    public interface IServicoAluno
    {
        IAluno ObterPorId(int idAluno);
        ICursoOnlineAluno ObterCursoOnlineDoAluno(int idUsuario, int idCurso);
    }
}
